// Part of the stand-in for the marketplace's open-API gateway and sign-in (see Program.cs).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace SmtGateway
{
    /// <summary>
    /// The logistics calls: services and their trial prices, seller addresses, warehouse orders,
    /// domestic companies, print fields and the warehouse orders of a trade order.
    /// </summary>
    public partial class GatewayServer
    {
        private readonly List<JObject> warehouseOrders = new List<JObject>();
        private long lastWarehouseOrderId = 9100000;

        private void AddLogisticsCalls()
        {
            apis["api.getOnlineLogisticsServiceListByOrderId"] = (seller, p, body) => GetOnlineLogisticsServiceList(seller, p);
            apis["alibaba.ae.api.getLogisticsSellerAddresses"] = (seller, p, body) => GetLogisticsSellerAddresses(seller, p);
            apis["api.createWarehouseOrder"] = (seller, p, body) => CreateWarehouseOrder(seller, p);
            apis["api.qureyWlbDomesticLogisticsCompany"] = (seller, p, body) => Success("result", data["domesticLogisticsCompanies"]);
            apis["alibaba.ae.logistics.getFieldInfoForPrint"] = (seller, p, body) => GetFieldInfoForPrint(seller, p);
            apis["api.getOnlineLogisticsInfo"] = (seller, p, body) => GetOnlineLogisticsInfo(seller, p);
        }

        /// <summary>
        /// The services that serve the order's country, priced per kg of the goods' weight.
        /// </summary>
        private JObject GetOnlineLogisticsServiceList(JObject seller, NameValueCollection p)
        {
            var country = SellerOrder(seller, p["orderId"])["receiptAddress"].Value<string>("country");
            double weight = p["goodsWeight"] == null ? 0 : double.Parse(p["goodsWeight"], CultureInfo.InvariantCulture);
            var services = data["logisticsServices"].Children<JObject>()
                .Where(s => s["countries"].Values<string>().Contains(country))
                .Select(s => new JObject
                {
                    ["logisticsServiceId"] = s["logisticsServiceId"],
                    ["logisticsServiceName"] = s["logisticsServiceName"],
                    ["logisticsTimeliness"] = s["logisticsTimeliness"],
                    ["deliveryAddress"] = s["deliveryAddress"],
                    ["warehouseName"] = s["warehouseName"],
                    ["isExpressLogisticsService"] = s["isExpressLogisticsService"],
                    ["trialResult"] = (s.Value<double>("pricePerKg") * weight).ToString("0.00", CultureInfo.InvariantCulture)
                });
            return Success("result", new JArray(services));
        }

        /// <summary>
        /// The seller's addresses of the kinds in the request; a kind the seller lacks: code -18.
        /// </summary>
        private JObject GetLogisticsSellerAddresses(JObject seller, NameValueCollection p)
        {
            var answer = new JObject { ["success"] = true };
            foreach (var kind in JArray.Parse(p["request"]).Values<string>())
            {
                var addresses = seller["addresses"][kind] as JArray;
                if (addresses == null || addresses.Count == 0)
                {
                    throw new GatewayError("-18", "seller has no " + kind + " address");
                }
                answer[kind + "SellerAddressesList"] = addresses;
            }
            return answer;
        }

        /// <summary>
        /// Checks the trade order, the shipping-fee agreement, the declared products and the
        /// sender address, then stores the warehouse order.
        /// </summary>
        private JObject CreateWarehouseOrder(JObject seller, NameValueCollection p)
        {
            var order = SellerOrder(seller, p["tradeOrderId"]);
            if (!seller.Value<bool>("shippingFeeAgreementSigned"))
            {
                throw new GatewayError("400", "please signing the Shipping Fee agreement!");
            }
            var products = JArray.Parse(p["declareProductDTOs"]);
            var orderProductIds = order["childOrderList"].Select(c => c.Value<long>("productId")).ToList();
            if (products.Any(d => d.Value<long>("productId") != 0 && !orderProductIds.Contains(d.Value<long>("productId"))))
            {
                throw new GatewayError("400", "declare product id is not this trade");
            }
            var addresses = JObject.Parse(p["addressDTOs"]);
            var sender = seller["addresses"]["sender"]?.FirstOrDefault(a => a.Value<long>("addressId") == addresses["sender"].Value<long>("addressId"));
            if (sender == null)
            {
                throw new GatewayError("400", "sender addressId is not the seller's");
            }
            var warehouseOrder = new JObject
            {
                ["warehouseOrderId"] = ++lastWarehouseOrderId,
                ["tradeOrderId"] = order["id"],
                ["seller"] = seller["loginId"],
                ["warehouseCarrierService"] = p["warehouseCarrierService"],
                ["domesticLogisticsCompanyId"] = p["domesticLogisticsCompanyId"],
                ["domesticLogisticsCompany"] = p["domesticLogisticsCompany"],
                ["domesticTrackingNo"] = p["domesticTrackingNo"],
                ["undeliverableDecision"] = p["undeliverableDecision"],
                ["logisticsStatus"] = "wait_warehouse_receive_goods",
                ["gmtCreate"] = DateTime.Now.ToString("yyyyMMddHHmmssfffzzz").Replace(":", string.Empty),
                ["sender"] = sender,
                ["receiver"] = addresses["receiver"],
                ["declareProducts"] = products
            };
            warehouseOrders.Add(warehouseOrder);
            return Success("result", new JObject { ["warehouseOrderId"] = warehouseOrder["warehouseOrderId"], ["tradeOrderId"] = order["id"] });
        }

        /// <summary>
        /// The print fields of one of the seller's warehouse orders; an unknown id: success false.
        /// </summary>
        private JObject GetFieldInfoForPrint(JObject seller, NameValueCollection p)
        {
            string id = JObject.Parse(p["request"]).Value<string>("id");
            var warehouseOrder = SellerWarehouseOrders(seller).FirstOrDefault(w => w.Value<string>("warehouseOrderId") == id);
            if (warehouseOrder == null)
            {
                return new JObject { ["success"] = false };
            }
            var answer = (JObject)warehouseOrder.DeepClone();
            answer["success"] = true;
            return answer;
        }

        /// <summary>
        /// The warehouse orders stored for one of the seller's trade orders.
        /// </summary>
        private JObject GetOnlineLogisticsInfo(JObject seller, NameValueCollection p)
        {
            string tradeOrderId = SellerOrder(seller, p["orderId"]).Value<string>("id");
            return Success("result", new JArray(SellerWarehouseOrders(seller).Where(w => w.Value<string>("tradeOrderId") == tradeOrderId)));
        }

        private IEnumerable<JObject> SellerWarehouseOrders(JObject seller)
        {
            return warehouseOrders.Where(w => w.Value<string>("seller") == seller.Value<string>("loginId"));
        }

        private static JObject Success(string key, JToken value)
        {
            return new JObject { ["success"] = true, [key] = value };
        }
    }
}
