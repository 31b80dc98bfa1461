/*
 * Wraps the AliExpress logistics calls for one shop. Each public method puts its arguments into a
 * name/value dictionary and sends it through ApiHelper, either as a GET through DownloadString or
 * as a form POST through SmtUploadData. It then parses the JSON reply with Newtonsoft.Json and
 * maps it to entity objects or raw tokens. Order creation builds the nested JSON it posts by hand,
 * escaping free-text values with the local JavaScriptStringEncode. It reacts to a few known error
 * messages, in one case by unlinking products and calling itself again. API failures arrive as
 * AliApiException from ApiHelper and are rethrown with the API name attached.
 */
using JSON.GTA.Entity;
using JSON.GTA.Entity.Warehouse;
using JSON.GTA.API.Contract;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JSON.GTA.Exceptions;
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using JSON.GTA.Utilities;
using System.Collections.ObjectModel;

namespace JSON.GTA.MsOrderAPI
{
    /// <summary>
    /// 速卖通Logistics相关API
    /// </summary>
    public class AliLogisticsApi
    {
        private string JavaScriptStringEncode(string value)
        {
            return System.Web.HttpUtility.JavaScriptStringEncode(value).Replace("\u00A0", " ").Replace("&", @"\u0026");
        }

        /// <summary>
        /// Accepts either of the two success flags used by the replies. A missing key reads as
        /// false through Json.NET's Value&lt;bool&gt;, so the result is true when at least one of
        /// "success" or "isSuccess" is true.
        /// </summary>
        private bool IsSuccess(JObject jObject)
        {
            return jObject.Value<bool>("success") || jObject.Value<bool>("isSuccess");
        }

        /// <summary>
        /// 获取订单的物流方案列表
        /// </summary>
        public IList<OnlineLogisticsService> GetOnlineLogisticsServiceListByOrderId(long orderId, MsShop currentShop, double? goodsWeight, int? goodsLength, int? goodsWidth, int? goodsHeight)
        {
            // Only orderId is always sent. Each optional weight or dimension is added only when it
            // has a value, so omitted ones are left out of the request entirely.
            var param = new Dictionary<string, string>();
            param["orderId"] = orderId.ToString();
            if (goodsWeight.HasValue)
            {
                // The invariant culture keeps a decimal point, so 1.5 is sent as "1.5" even where
                // the current culture would write "1,5".
                param["goodsWeight"] = goodsWeight.Value.ToString(CultureInfo.InvariantCulture);
            }
            if (goodsLength.HasValue)
            {
                param["goodsLength"] = goodsLength.ToString();
            }
            if (goodsWidth.HasValue)
            {
                param["goodsWidth"] = goodsWidth.ToString();
            }
            if (goodsHeight.HasValue)
            {
                param["goodsHeight"] = goodsHeight.ToString();
            }
            string apiName = "api.getOnlineLogisticsServiceListByOrderId";
            try
            {
                // The 3 passed on is ApiHelper's budget both for failed attempts and for token
                // refreshes after an authorization error.
                string resStr = ApiHelper.DownloadString(currentShop, apiName, param, 3);
                JObject jObject = JsonConvert.DeserializeObject(resStr) as JObject;
                // Error replies that carry an error code have already thrown inside ApiHelper, so
                // this check mainly covers replies with neither a success flag nor an error code.
                if (IsSuccess(jObject))
                {
                    JArray resultArray = jObject.Value<JArray>("result");
                    if (resultArray != null && resultArray.Count > 0)
                    {
                        var result = new List<OnlineLogisticsService>(resultArray.Count);
                        foreach (var item in resultArray)
                        {
                            // Any service whose id equals "HRB_WLB_RUSTONHEB", compared ignoring
                            // case, is dropped. All others are kept in reply order.
                            if (string.Compare(item.Value<string>("logisticsServiceId"), "HRB_WLB_RUSTONHEB", true) != 0)
                            {
                                // Missing string fields become null, and a missing
                                // isExpressLogisticsService becomes false.
                                result.Add(new OnlineLogisticsService(item.Value<string>("logisticsServiceId"), item.Value<string>("logisticsServiceName"),
                                item.Value<string>("trialResult"), item.Value<string>("logisticsTimeliness"), item.Value<string>("deliveryAddress"),
                                item.Value<string>("warehouseName"), item.Value<bool>("isExpressLogisticsService")));
                            }
                        }
                        return result;
                    }
                }
                // An unsuccessful reply, or an empty or missing result, yields an empty fixed-size
                // array rather than null, so callers can enumerate without a null check.
                return new OnlineLogisticsService[0];
            }
            catch (AliApiException ex)
            {
                // Rethrows with the API name so the caller sees which call failed. The error code
                // and message are carried over unchanged.
                throw new AliApiException(apiName, ex.ErrorCode, ex.ErrorMessage);
            }
        }

        /// <summary>
        /// 获取当前登录账号的卖家地址信息
        /// </summary>
        public WarehouseAddressInfo GetLogisticsSellerAddresses(MsShop currentShop, bool isPickup, bool isRefund)
        {
            string apiName = "alibaba.ae.api.getLogisticsSellerAddresses";
            try
            {
                var param = new Dictionary<string, string>();
                // The request value is a JSON array naming the address kinds wanted, and sender is
                // always in it. For example, isPickup=true with isRefund=false gives
                // ["sender","pickup"], both false gives ["sender"], and both true gives
                // ["sender","pickup","refund"].
                var contentString = isPickup ? "\"sender\",\"pickup\"" : "\"sender\"";
                var isRefundString = isRefund ? ",\"refund\"" : "";

                param["request"] = string.Format("[{0}]", contentString + isRefundString);
                // Sent as a form POST with a retry budget of 1.
                string resStr = ApiHelper.SmtUploadData(currentShop, apiName, param, 1);
                var result = new WarehouseAddressInfo();
                JObject jObject = JsonConvert.DeserializeObject<JObject>(resStr);
                // Each of the three lists is optional in the reply. A list that is absent leaves
                // the matching property of the result untouched, so callers must expect it unset.
                if (jObject["senderSellerAddressesList"] != null)
                {
                    // The token is turned back into text and parsed again as an array, and
                    // addresses keep their reply order. A value that is not a JSON array makes
                    // JArray.Parse throw here.
                    var senderAddressArray = JArray.Parse(jObject["senderSellerAddressesList"].ToString());
                    if (senderAddressArray != null)
                    {
                        var senderAddresses = new Address[senderAddressArray.Count];
                        for (int i = 0; i < senderAddresses.Length; i++)
                        {
                            senderAddresses[i] = GetAddress(senderAddressArray[i]);
                        }
                        result.SenderAddreaa = senderAddresses;
                    }
                }
                if (jObject["pickupSellerAddressesList"] != null)
                {
                    var pickupAddressArray = JArray.Parse(jObject["pickupSellerAddressesList"].ToString());
                    if (pickupAddressArray != null)
                    {
                        var pickupAddresses = new Address[pickupAddressArray.Count];
                        for (int i = 0; i < pickupAddresses.Length; i++)
                        {
                            pickupAddresses[i] = GetAddress(pickupAddressArray[i]);
                        }
                        result.PickUpAddress = pickupAddresses;
                    }
                }
                if (jObject["refundSellerAddressesList"] != null)
                {
                    var refundAddressArray = JArray.Parse(jObject["refundSellerAddressesList"].ToString());
                    if (refundAddressArray != null)
                    {
                        var refundAddresses = new Address[refundAddressArray.Count];
                        for (int i = 0; i < refundAddresses.Length; i++)
                        {
                            refundAddresses[i] = GetAddress(refundAddressArray[i]);
                        }
                        result.RefundAddress = refundAddresses;
                    }
                }
                return result;
            }
            catch (AliApiException ex)
            {
                // A message containing "-18" past its first character is replaced by an error
                // telling the seller to add address information in the AliExpress back office.
                if (ex.Message.IndexOf("-18") > 0)
                {
                    throw new AliApiException(apiName, "-18", "请到速卖通后台地址管理中添加地址信息！");
                }
                else
                {
                    // Other failures keep their code, with ex.Message rather than ErrorMessage as
                    // the text.
                    throw new AliApiException(apiName, ex.ErrorCode, ex.Message);
                }
            }
        }

        /// <summary>
        /// Maps one address object from the reply, where a missing field gives null, 0 or false.
        /// isDefault arrives as a number and only 1 counts as default. Fax and mobile are not read,
        /// so they keep the Address defaults.
        /// </summary>
        Address GetAddress(JToken jAddress)
        {
            return new Address
            {
                StreetAddress = jAddress.Value<string>("streetAddress"),
                Phone = jAddress.Value<string>("phone"),
                Postcode = jAddress.Value<string>("postcode"),
                TrademanageId = jAddress.Value<string>("trademanageId"),
                AddressId = jAddress.Value<long>("addressId"),
                City = jAddress.Value<string>("city"),
                Country = jAddress.Value<string>("country"),
                IsDefault = jAddress.Value<int>("isDefault") == 1,
                Email = jAddress.Value<string>("email"),
                County = jAddress.Value<string>("county"),
                Name = jAddress.Value<string>("name"),
                Province = jAddress.Value<string>("province"),
                IsNeedToUpdate = jAddress.Value<bool>("isNeedToUpdate"),
            };
        }

        /// <summary>
        /// 新建物流订单
        /// </summary>
        /// <param name="sender">寄货人地址（中国境内）</param>
        /// <param name="pickup">揽件地址</param>
        /// <param name="refund">退件地址（中国境内）</param>
        /// <returns>返回物流订单ID</returns>
        public long CreateWarehouseOrder(Address sender, Address pickup, Address refund, WarehouseOrder warehouseOrder, MsShop currentShop)
        {
            // Receiver postcodes are checked before any request is sent. Russia needs exactly 6
            // characters and Ukraine exactly 5. Only the length is checked, an empty or null
            // postcode passes, and other countries are not checked.
            if (warehouseOrder.Receiver.Country == "RU")
            {
                //验证俄罗斯的邮编位数
                if (!string.IsNullOrEmpty(warehouseOrder.Receiver.Postcode) && warehouseOrder.Receiver.Postcode.Length != 6)
                {
                    throw new Exception("俄罗斯邮编必须是6位数字！");
                }
            }
            else if (warehouseOrder.Receiver.Country == "UA")
            {
                //验证乌克兰的邮编位数
                if (!string.IsNullOrEmpty(warehouseOrder.Receiver.Postcode)
                    && warehouseOrder.Receiver.Postcode.Length != 5)
                {
                    throw new Exception("乌克兰邮编必须是5位数字！");
                }
            }
            string apiName = "api.createWarehouseOrder";
            var param = new Dictionary<string, string>();
            param["tradeOrderId"] = warehouseOrder.TradeOrderId.ToString();
            // The order source is always sent as "ESCROW". The carrier name and tracking number
            // are passed through JavaScriptStringEncode like the JSON fields.
            param["tradeOrderFrom"] = "ESCROW";
            param["warehouseCarrierService"] = warehouseOrder.WarehouseCarrierService;
            param["domesticLogisticsCompanyId"] = warehouseOrder.DomesticLogisticsCompanyId.ToString();
            param["domesticLogisticsCompany"] = JavaScriptStringEncode(warehouseOrder.DomesticLogisticsCompany);
            param["domesticTrackingNo"] = JavaScriptStringEncode(warehouseOrder.DomesticTrackingNo);
            param["declareProductDTOs"] = GetDeclareProductsJson(warehouseOrder.DeclareProducts);
            // The refund address is included exactly when NoChinaPost is false, the same condition
            // that adds undeliverableDecision below. Inclusion of the pickup address is decided
            // inside from IsPickup.
            param["addressDTOs"] = GetAddressDTOsData(warehouseOrder, sender, pickup, refund, !warehouseOrder.NoChinaPost);
            if (!warehouseOrder.NoChinaPost)
            {
                // IsRefund is converted to byte and sent as that number, so an underlying value of
                // 1 is sent as "1".
                param["undeliverableDecision"] = ((byte)warehouseOrder.IsRefund).ToString();
            }
            try
            {
                string resStr = ApiHelper.SmtUploadData(currentShop, apiName, param, 1);
                JObject jObject = JsonConvert.DeserializeObject(resStr) as JObject;
                // On success the new order id is read from result.warehouseOrderId.
                if (IsSuccess(jObject))
                {
                    return jObject["result"].Value<long>("warehouseOrderId");
                }
                else
                {
                    // Thrown inside the try, so the catch below inspects the full reply text the
                    // same way as errors raised by ApiHelper.
                    throw new AliApiException(apiName, string.Empty, resStr);
                }
            }
            catch (AliApiException ex)
            {
                // This exact English phrase becomes NotSignedShippingFeeAgreementException, and
                // the original code and text are dropped.
                if (ex.Message.IndexOf("please signing the Shipping Fee agreement!") != -1)
                {
                    throw new NotSignedShippingFeeAgreementException();
                }
                else if (ex.Message.IndexOf("wlTradeProductInfoDTO can not be empty") != -1
                    || ex.Message.IndexOf("declare product id is not this trade") != -1)
                {
                    // For these two declaration errors, every product with IsCurrentOrder is
                    // switched off, which makes GetDeclareProductsJson send productId 0 for it,
                    // and the order is created again. This changes the caller's DeclareProducts.
                    // The recursion ends after one extra attempt, because on the second pass no
                    // product is linked, flag stays false and the error is rethrown.
                    if (warehouseOrder.DeclareProducts != null)
                    {
                        bool flag = false;
                        foreach (var item in warehouseOrder.DeclareProducts)
                        {
                            if (item.IsCurrentOrder)
                            {
                                item.IsCurrentOrder = false;
                                flag = true;
                            }
                        }
                        if (flag)
                        {
                            return CreateWarehouseOrder(sender, pickup, refund, warehouseOrder, currentShop);
                        }
                    }
                    // Reached when the product list is null or no product was linked to this
                    // order.
                    throw new AliApiException(apiName, ex.ErrorCode, ex.ErrorMessage);
                }
                throw new AliApiException(apiName, ex.ErrorCode, ex.ErrorMessage);
            }
        }

        /// <summary>
        /// Builds the declareProductDTOs array by hand. Two products give "[{...},{...}]", and a
        /// null or empty collection gives "[]".
        /// </summary>
        private string GetDeclareProductsJson(ObservableCollection<DeclareProduct> declareProducts)
        {
            if (declareProducts == null || declareProducts.Count == 0)
            {
                return "[]";
            }
            StringBuilder jsonStr = new StringBuilder();
            jsonStr.Append("[");
            int i = 0;
            foreach (var product in declareProducts)
            {
                i++;
                jsonStr.Append("{");
                jsonStr.AppendFormat("\"categoryCnDesc\":\"{0}\",", JavaScriptStringEncode(product.CategoryCnDesc));
                jsonStr.AppendFormat("\"categoryEnDesc\":\"{0}\",", JavaScriptStringEncode(product.CategoryEnDesc));

                // Flags are sent as the numbers 1 or 0, not as true or false.
                jsonStr.AppendFormat("\"isContainsBattery\":{0},", product.IsContainsBattery ? 1 : 0);
                jsonStr.AppendFormat("\"isAneroidMarkup\":{0},", product.IsAneroidMarkup ? 1 : 0);
                jsonStr.AppendFormat("\"isOnlyBattery\":{0},", product.IsOnlyBattery ? 1 : 0);

                // The declared amount keeps at most 2 decimals and the weight at most 3: 12.345
                // becomes 12.35 and 0.1234 becomes 0.123. Both are written with a decimal point,
                // whatever the current culture.
                jsonStr.AppendFormat(CultureInfo.InvariantCulture, "\"productDeclareAmount\":{0:0.##},", product.ProductDeclareAmount);
                // Only a product linked to the current order keeps its product id, and the rest
                // send 0. The retry in CreateWarehouseOrder relies on this.
                jsonStr.AppendFormat("\"productId\":{0},", product.IsCurrentOrder ? product.ProductId : 0);
                jsonStr.AppendFormat("\"productNum\":{0},", product.ProductNum);
                // hsCode is written as it stands between the quotes, without
                // JavaScriptStringEncode.
                jsonStr.AppendFormat("\"hsCode\":\"{0}\",", product.HsCode);
                jsonStr.AppendFormat(CultureInfo.InvariantCulture, "\"productWeight\":{0:0.###}", product.ProductWeight);
                jsonStr.Append("}");
                // i counts the products already written, so a comma follows every object except
                // the last. With 3 products, commas go after the 1st and 2nd.
                if (i < declareProducts.Count)
                {
                    jsonStr.Append(",");
                }
            }
            jsonStr.Append("]");
            return jsonStr.ToString();
        }

        /// <summary>
        /// Builds addressDTOs. The receiver is sent with all its text fields escaped, while sender,
        /// pickup and refund are sent only as addressId values, such as those
        /// GetLogisticsSellerAddresses reads.
        /// </summary>
        private string GetAddressDTOsData(WarehouseOrder warehouseOrder, Address sender, Address pickup, Address refund, bool isRefund)
        {
            Address receiverAddress = warehouseOrder.Receiver;
            StringBuilder jsonStr = new StringBuilder();
            jsonStr.Append("{");
            jsonStr.Append("\"receiver\":{");
            jsonStr.AppendFormat("\"city\":\"{0}\",", JavaScriptStringEncode(receiverAddress.City));
            jsonStr.AppendFormat("\"country\":\"{0}\",", JavaScriptStringEncode(receiverAddress.Country));
            jsonStr.AppendFormat("\"email\":\"{0}\",", JavaScriptStringEncode(receiverAddress.Email));
            jsonStr.AppendFormat("\"fax\":\"{0}\",", JavaScriptStringEncode(receiverAddress.Fax));
            jsonStr.AppendFormat("\"mobile\":\"{0}\",", JavaScriptStringEncode(receiverAddress.Mobile));
            jsonStr.AppendFormat("\"name\":\"{0}\",", JavaScriptStringEncode(receiverAddress.Name));
            jsonStr.AppendFormat("\"phone\":\"{0}\",", JavaScriptStringEncode(receiverAddress.Phone));
            jsonStr.AppendFormat("\"postcode\":\"{0}\",", JavaScriptStringEncode(receiverAddress.Postcode));
            jsonStr.AppendFormat("\"province\":\"{0}\",", JavaScriptStringEncode(receiverAddress.Province));
            jsonStr.AppendFormat("\"streetAddress\":\"{0}\",", JavaScriptStringEncode(receiverAddress.StreetAddress));
            jsonStr.AppendFormat("\"trademanageId\":\"{0}\"", JavaScriptStringEncode(receiverAddress.TrademanageId));
            jsonStr.Append("},");
            jsonStr.Append("\"sender\":{");
            // The sender object is left open. Each optional section closes the previous one with
            // "}," before opening its own, and the first "}" below closes whichever is last. With
            // pickup off and refund on, the result is
            // {"receiver":{...},"sender":{"addressId":1},"refund":{"addressId":3}}.
            jsonStr.AppendFormat("\"addressId\":{0}", sender.AddressId);
            // pickup must be non-null when IsPickup is true, and refund must be non-null when
            // isRefund is true.
            if (warehouseOrder.IsPickup)
            {
                jsonStr.Append("},");
                jsonStr.Append("\"pickup\":{");
                jsonStr.AppendFormat("\"addressId\":{0}", pickup.AddressId);
            }

            if (isRefund)
            {
                jsonStr.Append("},");
                jsonStr.Append("\"refund\":{");
                jsonStr.AppendFormat("\"addressId\":{0}", refund.AddressId);
            }

            jsonStr.Append("}");
            // Closes the outer object that holds all the address sections.
            jsonStr.Append("}");
            return jsonStr.ToString();
        }

        /// <summary>
        /// 查询武林坝的境内物流公司列表
        /// </summary>
        public List<WlbDomesticLogistics> QureyWlbDomesticLogisticsCompany(MsShop currentShop)
        {
            string apiName = "api.qureyWlbDomesticLogisticsCompany";
            try
            {
                string resStr = string.Empty;
                // Makes up to three calls at this level, each using ApiHelper's own budget of 3.
                // The loop continues only when a reply parses but is not successful.
                for (int i = 0; i < 3; i++)
                {
                    // With null parameters, ApiHelper creates a dictionary that holds only the
                    // access token.
                    resStr = ApiHelper.DownloadString(currentShop, apiName, null, 3);
                    JObject jObject = JsonConvert.DeserializeObject(resStr) as JObject;
                    if (CommonData.IsSuccess(jObject))
                    {
                        List<WlbDomesticLogistics> companies = new List<WlbDomesticLogistics>();

                        // Each company field is optional: name and code default to "" and the id
                        // to 0. companyId is parsed as a long from its text, so a non-numeric
                        // value throws a FormatException that this method does not catch.
                        foreach (JToken jCompany in JsonConvert.DeserializeObject<JArray>(jObject["result"].ToString()))
                        {
                            string name = "";
                            if (jCompany["name"] != null) { name = jCompany["name"].ToString(); }
                            long companyId = 0;
                            if (jCompany["companyId"] != null) { companyId = long.Parse(jCompany["companyId"].ToString()); }
                            string companyCode = "";
                            if (jCompany["companyCode"] != null) { companyCode = jCompany["companyCode"].ToString(); }
                            companies.Add(new WlbDomesticLogistics(companyId, name, companyCode));
                        }
                        return companies;
                    }
                }
                // After three unsuccessful replies, the last reply text becomes the error message.
                // It is caught just below and rethrown with the API name.
                throw new AliApiException(apiName, string.Empty, resStr);
            }
            catch (AliApiException ex)
            {
                throw new AliApiException(apiName, ex.ErrorCode, ex.ErrorMessage);
            }
        }

        /// <summary>
        /// 物流详单及物流面单打印信息
        /// </summary>
        public JToken GetFieldInfoForPrint(MsShop currentShop, long logisticsNo)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            // The request is a small JSON object with the number as a quoted string, so 123 gives
            // {"id":"123"}.
            param.Add("request", "{\"id\":\"" + logisticsNo.ToString() + "\"}");
            string apiName = "alibaba.ae.logistics.getFieldInfoForPrint";
            try
            {
                string resStr = ApiHelper.DownloadString(currentShop, apiName, param, 3);
                JObject jObject = JsonConvert.DeserializeObject(resStr) as JObject;
                // Returns null when the reply is not successful. Transport and API errors surface
                // as AliApiException instead.
                if (CommonData.IsSuccess(jObject))
                {
                    return jObject.Value<JToken>();
                }
                return null;
            }
            catch (AliApiException ex)
            {
                throw new AliApiException(apiName, ex.ErrorCode, ex.ErrorMessage);
            }
        }

        /// <summary>
        /// 获取在线发货支持的物流服务列表
        /// </summary>
        public JToken[] GetOnlineLogisticsInfo(MsShop shopinfo, string orderId)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            // The order id is passed through as given, without parsing or formatting.
            param.Add("orderId", orderId);
            string apiName = "api.getOnlineLogisticsInfo";
            try
            {
                string resStr = ApiHelper.DownloadString(shopinfo, apiName, param, 3);
                JObject jObject = JsonConvert.DeserializeObject(resStr) as JObject;
                if (CommonData.IsSuccess(jObject))
                {
                    JArray resultArray = jObject.Value<JArray>("result");
                    // Unlike GetOnlineLogisticsServiceListByOrderId, a missing result or an
                    // unsuccessful reply gives null rather than an empty collection. Items are
                    // returned unmapped, in reply order.
                    if (resultArray != null)
                    {
                        return resultArray.ToArray();
                    }
                }
                return null;
            }
            catch (AliApiException ex)
            {
                throw new AliApiException(apiName, ex.ErrorCode, ex.ErrorMessage);
            }
        }

    }
}
