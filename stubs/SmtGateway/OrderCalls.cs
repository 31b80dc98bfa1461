// Part of the stand-in for the marketplace's open-API gateway and sign-in (see Program.cs).
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace SmtGateway
{
    /// <summary>
    /// The order calls: list, detail, buyer level, receipt time extension and tracking.
    /// </summary>
    public partial class GatewayServer
    {
        /// <summary>
        /// The most days in all that the buyer's time to confirm receipt may be extended by.
        /// </summary>
        private const int MaxExtendedDays = 30;

        private void AddOrderCalls()
        {
            apis["api.findOrderListQuery"] = (seller, p, body) => FindOrderListQuery(seller, p);
            apis["api.findOrderById"] = (seller, p, body) => FindOrderById(seller, p);
            apis["api.queryAccountLevel"] = (seller, p, body) => new JObject { ["level"] = Buyer(p["loginId"])["level"] };
            apis["api.extendsBuyerAcceptGoodsTime"] = (seller, p, body) => ExtendsBuyerAcceptGoodsTime(seller, p);
            apis["api.queryTrackingResult"] = (seller, p, body) => QueryTrackingResult(p);
        }

        private JObject FindOrderListQuery(JObject seller, NameValueCollection p)
        {
            var start = p["createDateStart"] == null ? DateTime.MinValue : ParseListDate(p["createDateStart"]);
            var end = p["createDateEnd"] == null ? DateTime.MaxValue : ParseListDate(p["createDateEnd"]);
            var orders = data["orders"].Children<JObject>()
                .Where(o => o.Value<string>("seller") == seller.Value<string>("loginId"))
                .Where(o => p["orderStatus"] == null || o.Value<string>("orderStatus") == p["orderStatus"])
                .Where(o => CreateTime(o) >= start && CreateTime(o) <= end)
                .OrderByDescending(CreateTime)
                .ToList();
            int page = int.Parse(p["page"] ?? "1");
            int pageSize = int.Parse(p["pageSize"] ?? "50");
            var list = new JArray(orders.Skip((page - 1) * pageSize).Take(pageSize).Select(ListEntry));
            return new JObject { ["totalItem"] = orders.Count, ["orderList"] = list };
        }

        /// <summary>
        /// An order list entry, derived from the stored order.
        /// </summary>
        private JObject ListEntry(JObject order)
        {
            var buyer = Buyer(order.Value<string>("buyer"));
            var entry = new JObject
            {
                ["orderId"] = order["id"],
                ["gmtCreate"] = order["gmtCreate"],
                ["orderStatus"] = order["orderStatus"],
                ["logisticsStatus"] = order["logisticsStatus"],
                ["frozenStatus"] = order["frozenStatus"],
                ["issueStatus"] = order["issueStatus"],
                ["payAmount"] = order["orderAmount"],
                ["buyerSignerFullname"] = buyer.Value<string>("firstName") + " " + buyer.Value<string>("lastName"),
                ["productList"] = new JArray(order["childOrderList"].Select(child => new JObject
                {
                    ["productId"] = child["productId"],
                    ["productImgUrl"] = child["productImgUrl"],
                    ["productSnapUrl"] = child["productSnapUrl"]
                }))
            };
            CopyIfPresent(order, "gmtPaySuccess", entry, "gmtPayTime");
            CopyIfPresent(order, "timeoutLeftTime", entry, "timeoutLeftTime");
            CopyIfPresent(order, "loanInfo", entry, "loanAmount");
            var firstLogistics = order["logisticInfoList"] == null ? null : order["logisticInfoList"].FirstOrDefault() as JObject;
            if (firstLogistics != null)
            {
                CopyIfPresent(firstLogistics, "gmtSend", entry, "gmtSendGoodsTime");
            }
            return entry;
        }

        private JObject FindOrderById(JObject seller, NameValueCollection p)
        {
            var order = (JObject)SellerOrder(seller, p["orderId"]).DeepClone();
            var buyer = Buyer(order.Value<string>("buyer"));
            order["buyerInfo"] = new JObject
            {
                ["loginId"] = buyer["loginId"],
                ["firstName"] = buyer["firstName"],
                ["lastName"] = buyer["lastName"],
                ["email"] = buyer["email"],
                ["country"] = buyer["country"]
            };
            return order;
        }

        private JObject ExtendsBuyerAcceptGoodsTime(JObject seller, NameValueCollection p)
        {
            var order = SellerOrder(seller, p["orderId"]);
            if (order.Value<string>("orderStatus") != "WAIT_BUYER_ACCEPT_GOODS")
            {
                throw new GatewayError("200", "order status is not WAIT_BUYER_ACCEPT_GOODS");
            }
            int day = int.Parse(p["day"]);
            int extendedDays = order.Value<int>("extendedDays") + day;
            if (day <= 0 || extendedDays > MaxExtendedDays)
            {
                throw new GatewayError("201", "extended days exceed the limit of " + MaxExtendedDays);
            }
            order["extendedDays"] = extendedDays;
            order["timeoutLeftTime"] = order.Value<long>("timeoutLeftTime") + day * 86400000L;
            return new JObject { ["success"] = true };
        }

        private JObject QueryTrackingResult(NameValueCollection p)
        {
            var tracking = data["tracking"].Children<JObject>().FirstOrDefault(t =>
                t.Value<string>("serviceName") == p["serviceName"] && t.Value<string>("logisticsNo") == p["logisticsNo"]);
            if (tracking == null)
            {
                return new JObject { ["success"] = false, ["details"] = new JArray() };
            }
            return new JObject { ["success"] = true, ["details"] = tracking["events"] };
        }

        /// <summary>
        /// The seller's own order: code 100 when there is no such order, 601 when it is another's.
        /// </summary>
        private JObject SellerOrder(JObject seller, string orderId)
        {
            var order = data["orders"].Children<JObject>().FirstOrDefault(o => o.Value<string>("id") == orderId);
            if (order == null)
            {
                throw new GatewayError("100", "order " + orderId + " does not exist");
            }
            if (order.Value<string>("seller") != seller.Value<string>("loginId"))
            {
                throw new GatewayError("601", "order " + orderId + " belongs to another seller");
            }
            return order;
        }

        private JObject Buyer(string loginId)
        {
            var buyer = data["buyers"].Children<JObject>().FirstOrDefault(b => b.Value<string>("loginId") == loginId);
            if (buyer == null)
            {
                throw new GatewayError("9033", "buyer " + loginId + " does not exist");
            }
            return buyer;
        }

        private static DateTime CreateTime(JObject order)
        {
            return DateTime.ParseExact(order.Value<string>("gmtCreate").Substring(0, 17), "yyyyMMddHHmmssfff", CultureInfo.InvariantCulture);
        }

        private static DateTime ParseListDate(string value)
        {
            return DateTime.ParseExact(value, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }

        private static void CopyIfPresent(JObject source, string sourceKey, JObject target, string targetKey)
        {
            if (source[sourceKey] != null)
            {
                target[targetKey] = source[sourceKey];
            }
        }
    }
}
