/*
 * Wraps the marketplace order endpoints. Each public method fills a string dictionary of request
 * parameters, sends it through ApiHelper.DownloadString with the shop and an API name, and maps
 * the JSON reply into entity objects. The private mapping helpers copy JSON tokens field by field
 * and pass status codes through the converters at the end of the class, which turn them into
 * Chinese display labels. An AliApiException from a call is thrown again with the API name
 * attached, while other exceptions pass through unchanged. The class has no fields, so calls share
 * no state; GetOrderDetail makes a second call per order for the buyer's account level.
 */
using JSON.GTA.API.Contract;
using JSON.GTA.Entity;
using JSON.GTA.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace JSON.GTA.MsOrderAPI.Ali
{
    public class MsOrderApi:IMsOrdesApi
    {

        /// <summary>
        /// Asks the API to extend one order's buyer goods-acceptance period by day days. It only
        /// ever returns true; every failure reaches the caller as an AliApiException.
        /// </summary>
        public bool ExtendsBuyerAcceptGoodsTime(MsShop currentShop, long orderId, int day)
        {
            string apiName = "api.extendsBuyerAcceptGoodsTime";
            var p = new Dictionary<string, string>();
            p["orderId"] = orderId.ToString();
            p["day"] = day.ToString();
            try
            {
                var jsonResult = ApiHelper.DownloadString(currentShop, apiName, p);
                var result = JsonConvert.DeserializeObject(jsonResult) as JObject;
                if (CommonData.IsSuccess(result))
                {
                    return true;
                }
                else
                {
                    // A reply that CommonData.IsSuccess rejects is thrown with the raw JSON, so it
                    // lands in the catch below together with errors raised inside ApiHelper.
                    throw new AliApiException(apiName, string.Empty, jsonResult);
                }
            }
            catch (AliApiException err)
            {
                string msg;
                // Known codes get a Chinese message naming the order: 201 means the extension
                // exceeds the allowed time, 100 means the order does not exist, and 601 means the
                // account has no permission to modify it. For 200 and 210 the order is not waiting
                // for buyer receipt. Any other code keeps the error's own message.
                switch (err.ErrorCode)
                {
                    case "201":
                        msg = string.Format("对订单(ID:{0})延长时间超过了系统允许时间。", orderId);
                        break;
                    case "100":
                        msg = string.Format("订单(ID:{0})不存在，无法延长买家收货时间", orderId);
                        break;
                    case "601":
                        msg = string.Format("查询该帐号无权限对订单(ID:{0})进行数据修改。", orderId);
                        break;
                    case "200":
                    case "210":
                        msg = string.Format("无法对订单(ID:{0})进行延长买家收货时间，请检查订单是否属于等待买家收货状态", orderId);
                        break;
                    default:
                        msg = err.ErrorMessage;
                        break;
                }
                // The rethrown exception carries this method's API name and the original error
                // code.
                throw new AliApiException(apiName, err.ErrorCode, msg);
            }
        }

        /// <summary>
        /// Fetches one order by id and hands the whole JSON object to GenOrderDetail. Only
        /// AliApiException is rewrapped with the API name; parse and mapping errors propagate as
        /// they are.
        /// </summary>
        public MsOrderDetail GetOrderDetail(MsShop currentShop, long orderId)
        {
            var p = new Dictionary<string, string>();
            p.Add("orderId", orderId.ToString());
            string apiName = "api.findOrderById";
            try
            {
                var jsonResult = ApiHelper.DownloadString(currentShop, apiName, p);
                var result = JsonConvert.DeserializeObject<JObject>(jsonResult);

               string strDate = result["gmtCreate"].ToString().Substring(0, 17);
                var gmtCreate = DateTime.ParseExact(strDate, "yyyyMMddHHmmssfff", null);

                return GenOrderDetail(currentShop,result);
            }
            catch (AliApiException err)
            {
                throw new AliApiException(apiName, err.ErrorCode, err.ErrorMessage);
            }
        }

        /// <summary>
        /// Builds an MsOrderDetail from a findOrderById reply. Keys read without a null check must
        /// be present, or the indexing or parsing throws. These include id, buyerInfo,
        /// logisticsAmount, orderAmount, initOderAmount, childOrderList with each child's
        /// orderStatus and productPrice, gmtCreate, loanInfo and orderStatus. Optional parts are
        /// tested before use.
        /// </summary>
        private MsOrderDetail GenOrderDetail(MsShop currentShop,JObject jObject)
        {

            //获取订单
            MsOrderDetail orderDetail = new MsOrderDetail();
            orderDetail.OrderId = jObject["id"].ToString();

            //获取收货地址
            var jReceiptAddress = jObject["receiptAddress"] as JObject;
            // The address and contact fields are copied only when receiptAddress has at least one
            // property; otherwise they all stay unset.
            if (jReceiptAddress.Count != 0)
            {
                orderDetail.Zip = ApiHelper.ToValue(jReceiptAddress["zip"], null);
                orderDetail.Province = ApiHelper.ToValue(jReceiptAddress["province"], null);
                orderDetail.Country = ApiHelper.ToValue(jReceiptAddress["country"], null);
                orderDetail.City = ApiHelper.ToValue(jReceiptAddress["city"], null);
                orderDetail.DetailAddress = ApiHelper.ToValue(jReceiptAddress["detailAddress"], null);
                orderDetail.Address2 = ApiHelper.ToValue(jReceiptAddress["address2"], null);

                string phoneNumber = ApiHelper.ToValue(jReceiptAddress["phoneNumber"], null);
                string phoneArea = ApiHelper.ToValue(jReceiptAddress["phoneArea"], null);
                string phoneCountry = ApiHelper.ToValue(jReceiptAddress["phoneCountry"], null);
                // Blank parts are dropped before joining. For example, country "1", an empty area
                // and number "2345" give "1-2345". If all three are blank, the join is empty and
                // Tel becomes null.
                var tel = string.Join("-", new[] { phoneCountry, phoneArea, phoneNumber }.Where(item => !string.IsNullOrWhiteSpace(item)));
                orderDetail.Tel = string.IsNullOrWhiteSpace(tel) ? null : tel;
                orderDetail.MobileNo = ApiHelper.ToValue(jReceiptAddress["mobileNo"], null);
                orderDetail.ContactPerson = ApiHelper.ToValue(jReceiptAddress["contactPerson"], null);
            }
            //获取买家信息
            var buyerInfo = jObject["buyerInfo"] as JObject;
            // First and last name are joined with a single space between them.
            orderDetail.BuyerName = ApiHelper.ToValue(buyerInfo["firstName"], null) + " " + ApiHelper.ToValue(buyerInfo["lastName"], null);
            orderDetail.BuyerLoginId = ApiHelper.ToValue(buyerInfo["loginId"], null);
            orderDetail.BuyerEmail = ApiHelper.ToValue(buyerInfo["email"], null);
            orderDetail.BuyerCountry = ApiHelper.ToValue(buyerInfo["country"], null);
            // The buyer level needs its own API call. Any exception from it is swallowed, so the
            // detail is still returned with BuyerLever left unset.
            try
            {
                orderDetail.BuyerLever = QueryAccountLevel(currentShop, orderDetail.BuyerLoginId);
            }
            catch
            {
            }

            //获取交易成功时间
            if (jObject["gmtTradeEnd"] != null)
            {
                // Timestamps keep only their first 17 characters, the length of yyyyMMddHHmmssfff.
                // Anything after them is ignored, and a shorter value throws from Substring.
                string tradeEndTime = jObject["gmtTradeEnd"].ToString().Substring(0, 17);
                orderDetail.TradeEndTime = DateTime.ParseExact(tradeEndTime, "yyyyMMddHHmmssfff", null);
            }

            //物流状态
            orderDetail.LogisticsStatus = LogisticsStatusConverter((jObject.Value<string>("logisticsStatus")));
            
            //物流费用
            var jlogisticsAmount = jObject["logisticsAmount"] as JObject;
            // Amounts are read in the invariant number format; a missing amount counts as 0.
            orderDetail.LogisticsAmount = jlogisticsAmount.Value<double>("amount");
            
            // LogisticsInfos stays unset when the reply has no logisticInfoList. Otherwise it gets
            // one entry per element, in reply order.
            if (jObject["logisticInfoList"] != null)
            {
                List<MsLogisticsinfo> logisticsInfos = new List<MsLogisticsinfo>();
                var jLogisticsList = jObject["logisticInfoList"] as JArray;
                for (int i = 0; i < jLogisticsList.Count; i++)
                {
                    var jLogistics = jLogisticsList[i];
                    MsLogisticsinfo logisticsInfo = new MsLogisticsinfo();
                    logisticsInfo.LogisticsTypeCode = ApiHelper.ToValue(jLogistics["logisticsTypeCode"], null);
                    logisticsInfo.LogisticsServiceName = ApiHelper.ToValue(jLogistics["logisticsServiceName"], null);
                    logisticsInfo.LogisticsNo = ApiHelper.ToValue(jLogistics["logisticsNo"], null);
                    // Send and receive times are optional for each shipment and are set only when
                    // their keys exist.
                    if (jLogistics["gmtSend"] != null)
                    {
                        string gmtSend = jLogistics["gmtSend"].ToString().Substring(0, 17);
                        logisticsInfo.SendTime = DateTime.ParseExact(gmtSend, "yyyyMMddHHmmssfff", null);
                    }
                    logisticsInfo.ReceiveStatus = ReceiveStatusConverter(ApiHelper.ToValue(jLogistics["receiveStatus"], null));
                    if (jLogistics["gmtReceived"] != null)
                    {
                        string gmtReceived = jLogistics["gmtReceived"].ToString().Substring(0, 17);
                        logisticsInfo.ReceivedTime = DateTime.ParseExact(gmtReceived, "yyyyMMddHHmmssfff", null);
                    }

                    logisticsInfos.Add(logisticsInfo);
                }
                orderDetail.LogisticsInfos = logisticsInfos.ToArray();
            }

            //订单冻结状态
            orderDetail.FrozenStatus = FrozenStatusConverter(jObject.Value<string>("frozenStatus"));

            //订单纠纷状态
            orderDetail.IssueStatus = IssueStatusConverter(jObject.Value<string>("issueStatus"));

            //订单总金额
            var jorderAmount = jObject["orderAmount"] as JObject;
            orderDetail.OrderAmount = jorderAmount.Value<double>("amount");

            //初始的订单总金额
            var jinitOderAmount = jObject["initOderAmount"] as JObject;
            orderDetail.InitOrderAmount = jinitOderAmount.Value<double>("amount");

            // Each child order becomes one MsOrderProductInfo. Numeric fields give ToValue "0" as
            // the fallback before int.Parse or long.Parse.
            List<MsOrderProductInfo> productList = new List<MsOrderProductInfo>();
            var jproductList = jObject["childOrderList"] as JArray;
            for (int i = 0; i < jproductList.Count; i++)
            {
                var oneproduct = new MsOrderProductInfo();
                oneproduct.ChildOrderId = long.Parse(ApiHelper.ToValue(jproductList[i]["id"], "0"));
                oneproduct.LotNum = int.Parse(ApiHelper.ToValue(jproductList[i]["lotNum"], "0"));
                oneproduct.ProductUnit = ApiHelper.ToValue(jproductList[i]["productUnit"], null);
                oneproduct.SkuCode = ApiHelper.ToValue(jproductList[i]["skuCode"], null);
                // productAttributes arrives as a JSON string of its own and is flattened to
                // readable text by ConverterProductAttribute.
                oneproduct.ProductAttributes = ConverterProductAttribute(ApiHelper.ToValue(jproductList[i]["productAttributes"], null));
                oneproduct.IssueStatus = IssueStatusConverter(ApiHelper.ToValue(jproductList[i]["issueStatus"], null));
                oneproduct.FrozenStatus = FrozenStatusConverter(ApiHelper.ToValue(jproductList[i]["frozenStatus"], null));
                oneproduct.FundStatus = FundStatusConverter(ApiHelper.ToValue(jproductList[i]["fundStatus"], null));
                MsOrderStatus childOrderStatus;
                // Enum.TryParse matches the status text against MsOrderStatus; an unmatched value
                // leaves OrderStatus at its default instead of throwing.
                if (Enum.TryParse(jproductList[i]["orderStatus"].ToString(), out childOrderStatus))
                {
                    oneproduct.OrderStatus = childOrderStatus;
                }
                oneproduct.ProductCount = int.Parse(ApiHelper.ToValue(jproductList[i]["productCount"], "0"));
                oneproduct.ProductId = long.Parse(ApiHelper.ToValue(jproductList[i]["productId"], "0"));
                oneproduct.ProductName = ApiHelper.ToValue(jproductList[i]["productName"], null);

                //商品单价
                var jproductPrice = jproductList[i]["productPrice"] as JObject;
                oneproduct.ProductPrice = jproductPrice.Value<double>("amount");

                oneproduct.ProductStandard = ApiHelper.ToValue(jproductList[i]["productStandard"], null);
                oneproduct.ProductUnit = ApiHelper.ToValue(jproductList[i]["productUnit"], null);

                productList.Add(oneproduct);
            }
            orderDetail.OrderProducts = productList.ToArray();
            orderDetail.CreteTime = DateTime.ParseExact(jObject["gmtCreate"].ToString().Substring(0, 17), "yyyyMMddHHmmssfff", null);
            orderDetail.OperatorLoginId = ApiHelper.ToValue(jObject["sellerOperatorLoginId"], null);
            //获取贷款金额
            var jloanInfo = jObject["loanInfo"] as JObject;
            // LoanAmount is taken only when loanInfo holds a currency object; otherwise it stays
            // unset.
            if (jloanInfo["currency"] is JObject)
            {
                    orderDetail.LoanAmount = jloanInfo.Value<double>("amount");
            }
            MsOrderStatus orderStatus;
            if (Enum.TryParse(jObject["orderStatus"].ToString(), out orderStatus))
            {
                orderDetail.OrderStatus = orderStatus;
            }
            orderDetail.LoanStatus = ApiHelper.ToValue(jObject["loanStatus"], null);
            // Value<JObject> returns null when refundInfo is absent, so RefundStatus is set only
            // for orders carrying refund data. refundStatus is mapped with the fund-status labels.
            var jrefundInfo = jObject.Value<JObject>("refundInfo");
            if (jrefundInfo != null)
            {
                orderDetail.RefundStatus = FundStatusConverter(jrefundInfo.Value<string>("refundStatus"));
            }
            // PayTime stays unset when gmtPaySuccess is missing or blank.
            string payTime = jObject.Value<string>("gmtPaySuccess");
            if (!string.IsNullOrWhiteSpace(payTime))
            {
                orderDetail.PayTime = DateTime.ParseExact(payTime.Substring(0, 17), "yyyyMMddHHmmssfff", null);
            }
            orderDetail.FundStatus = FundStatusConverter(jObject.Value<string>("fundStatus")); 
            return orderDetail;
        }

        /// <summary>
        /// Turns a productAttributes JSON string into one "pName : value" line per entry of its sku
        /// array, joined by Environment.NewLine. A non-blank selfDefineValue wins over pValue, so
        /// {pName:"Size", pValue:"L", selfDefineValue:"XL"} gives "Size : XL". Blank or null input
        /// returns null.
        /// </summary>
        private string ConverterProductAttribute(string productAttribute)
        {
            if (!string.IsNullOrWhiteSpace(productAttribute))
            {
                var list = new List<string>();
                foreach (var pro in JObject.Parse(productAttribute).Value<JArray>("sku"))
                {
                    string pValue;
                    if (string.IsNullOrWhiteSpace(pro.Value<string>("selfDefineValue")))
                    {
                        pValue = pro.Value<string>("pValue");
                    }
                    else
                    {
                        pValue = pro.Value<string>("selfDefineValue");
                    }
                    list.Add(pro.Value<string>("pName") + " : " + pValue);
                }
                return string.Join(Environment.NewLine, list);
            }
            return null;
        }

        /// <summary>
        /// 查询订单列表
        /// </summary>
        /// <param name="currentShop">当前店铺</param>
        /// <param name="fromDate">起始日期</param>
        /// <param name="toDate">结束日期</param>
        /// <param name="orderState">订单状态</param>
        /// <param name="pageIndex">页码</param>
        public MsOrderInfo[] GetOrderList(MsShop currentShop, DateTime? fromDate, DateTime? toDate, MsOrderStatus orderState, uint pageIndex, out uint totalPage)
        {
            // Each call returns a single page of at most 50 orders, together with the page count
            // needed to walk the rest.
            List<MsOrderInfo> orderLists = new List<MsOrderInfo>();
            uint pageSize = 50;
            // Pages are numbered from 1, and 0 is treated as the first page.
            if (pageIndex == 0) { pageIndex = 1; }
            string apiName = "api.findOrderListQuery";
            var p = new Dictionary<string, string>();
            p.Add("page", pageIndex.ToString());
            p.Add("pageSize", pageSize.ToString());
            if (fromDate.HasValue)
            {
                // Date bounds are sent as MM/dd/yyyy HH:mm:ss with the invariant culture, so the
                // text does not depend on the machine's culture. A null bound is simply left out.
                p.Add("createDateStart", fromDate.Value.ToString("MM/dd/yyyy HH:mm:ss", DateTimeFormatInfo.InvariantInfo));
            }
            if (toDate.HasValue)
            {
                p.Add("createDateEnd", toDate.Value.ToString("MM/dd/yyyy HH:mm:ss", DateTimeFormatInfo.InvariantInfo));
            }
            // The 全部 (all) status sends no filter; any other status is sent by its enum member
            // name.
            if (orderState != MsOrderStatus.全部)
            {
                p.Add("orderStatus", orderState.ToString());
            }
            try
            {
                var jOrderInfo = JsonConvert.DeserializeObject<JObject>(ApiHelper.DownloadString(currentShop, apiName, p,6));
                //记录有多少页
                var totalCount = ApiHelper.ToValue(jOrderInfo["totalItem"], null);
                if (totalCount != null)
                {
                    var totalItem = uint.Parse(ApiHelper.ToValue(jOrderInfo["totalItem"], "0"));
                    totalPage = totalItem / pageSize;
                    if (totalItem % pageSize > 0)
                    {
                        totalPage = totalPage + 1;
                    }
                }
                else
                {
                    totalPage = 1;
                }
                // A missing orderList yields an empty array rather than null.
                var jorderList = jOrderInfo["orderList"] as JArray;
                if (jorderList != null)
                {
                    foreach (var item in jorderList)
                    {
                        var aliOrderId = long.Parse(ApiHelper.ToValue(item["orderId"], "0"));
                        MsOrderInfo order = GenListOrderData(item);
                        orderLists.Add(order);
                    }
                }
                return orderLists.ToArray();
            }
            catch (AliApiException err)
            {
                throw new AliApiException(apiName, err.ErrorCode, err.ErrorMessage);
            }
        }


        /// <summary>
        /// Maps one orderList entry to an MsOrderInfo. orderId, payAmount, gmtCreate and
        /// orderStatus are read without null checks and must be present. Escrow, loan, pay time,
        /// timeout, send time and products are optional.
        /// </summary>
        private MsOrderInfo GenListOrderData(JToken jsonOrderObj)
        {
            var msOrderInfo = new MsOrderInfo();

            msOrderInfo.OrderId = jsonOrderObj["orderId"].ToString();
            var escrowFee = jsonOrderObj.Value<JObject>("escrowFee");
            if (escrowFee != null)
            {
                msOrderInfo.EscrowFee = escrowFee.Value<float>("amount");
            }
            var loanAmount = jsonOrderObj.Value<JObject>("loanAmount");
            if (loanAmount != null)
            {
                msOrderInfo.LoanAmount = loanAmount.Value<double>("amount");
            }
            msOrderInfo.FrozenStatus = FrozenStatusConverter(jsonOrderObj.Value<string>("frozenStatus"));
            msOrderInfo.IssueStatus = IssueStatusConverter(jsonOrderObj.Value<string>("issueStatus"));

            var jpayAmount = jsonOrderObj["payAmount"] as JObject;
            msOrderInfo.PayAmount = jpayAmount.Value<double>("amount");

            msOrderInfo.CreateTime = DateTime.ParseExact(jsonOrderObj["gmtCreate"].ToString().Substring(0, 17), "yyyyMMddHHmmssfff", null);

            MsOrderStatus orderStatus;
            if (Enum.TryParse(jsonOrderObj["orderStatus"].ToString(), out orderStatus))
            {
                msOrderInfo.OrderStatus = orderStatus;
            }
            if (jsonOrderObj["gmtPayTime"] != null)
            {
                msOrderInfo.PayTime = DateTime.ParseExact(jsonOrderObj["gmtPayTime"].ToString().Substring(0, 17), "yyyyMMddHHmmssfff", null);

            }
            if (jsonOrderObj["timeoutLeftTime"] != null)
            {
                // timeoutLeftTime is a remaining span in milliseconds added to the local clock at
                // mapping time; 3600000 gives an expiry one hour from now.
                msOrderInfo.ExpiredDate = DateTime.Now.AddMilliseconds(double.Parse(jsonOrderObj["timeoutLeftTime"].ToString()));
            }
            msOrderInfo.BuyerName = jsonOrderObj.Value<string>("buyerSignerFullname");
            msOrderInfo.OrderDetailUrl = jsonOrderObj.Value<string>("orderDetailUrl");
            msOrderInfo.LogisticsStatus = LogisticsStatusConverter(jsonOrderObj.Value<string>("logisticsStatus"));
            // EscrowFee ends up as 5% of PayAmount, rounded to two decimals with midpoints away
            // from zero; a PayAmount of 123.4 gives 6.17.
            msOrderInfo.EscrowFee = Math.Round(msOrderInfo.PayAmount * 0.05, 2, MidpointRounding.AwayFromZero);
            if (jsonOrderObj["gmtSendGoodsTime"] != null)
            {
                msOrderInfo.SendGoodTime = DateTime.ParseExact(jsonOrderObj["gmtSendGoodsTime"].ToString().Substring(0, 17), "yyyyMMddHHmmssfff", null);
            }
            var products = new List<MsOrderProductSimple>();
            // Each productList entry must carry productId, productImgUrl and productSnapUrl,
            // because their ToString calls have no null check. Without productList, Proudcts is an
            // empty array.
            if (jsonOrderObj["productList"] != null)
            {
                foreach (var item in jsonOrderObj["productList"] as JArray)
                {
                    var product = new MsOrderProductSimple();
                    product.PorudctId = item["productId"].ToString();
                    product.ProductImageUrl = item["productImgUrl"].ToString();
                    product.ProductUrl = item["productSnapUrl"].ToString();
                    products.Add(product);
                }
            }
            msOrderInfo.Proudcts = products.ToArray();
            return msOrderInfo;
        }


        /// <summary>
        /// Looks up a buyer's account level, sending the same login id as both ownerMemberId and
        /// loginId.
        /// </summary>
        public string QueryAccountLevel(MsShop currentShop, string buyerLoginId)
        {
            string apiName = "api.queryAccountLevel";
            try
            {
                Dictionary<string, string> p = new Dictionary<string, string>();
                p["ownerMemberId"] = buyerLoginId;
                p["loginId"] = buyerLoginId;
                //等级
                var customerJson = ApiHelper.DownloadString(currentShop, apiName, p);
                // The reply is scanned as text rather than parsed. The pattern needs a "level" key
                // whose value is A plus one digit, with key and value quoted by the same mark
                // through \1. So "level":"A3" or 'level':'A3' returns A3.
                var match = Regex.Match(customerJson, "([\"'])level\\1\\s*:\\s*\\1(A[0-9])\\1");
                if (match.Success)
                {
                    return match.Groups[2].Value;
                }
                else
                {
                    // A reply without such a level is raised with the raw response and rewrapped
                    // below with the API name; GenOrderDetail swallows it.
                    throw new AliApiException(string.Empty, customerJson);
                }
            }
            catch (AliApiException err)
            {
                throw new AliApiException(apiName, err.ErrorCode, err.ErrorMessage);
            }
        }
        
        /// <summary>
        /// Fetches tracking events for one shipment. A service name of "Other", in any letter case,
        /// returns null without calling the API.
        /// </summary>
        public LogisticsTrackingResult[] QueryTrackingResult(MsShop currentShop, string serviceName, string logisticsNo, string countryCode, string orderId)
        {
            if (string.Compare("Other", serviceName, true) == 0)
            {
                return null;
            }
            var p = new Dictionary<string, string>();
            p["serviceName"] = serviceName;
            p["logisticsNo"] = logisticsNo;
            p["toArea"] = countryCode;
            // origin is always ESCROW, and the order id is sent as outRef.
            p["origin"] = "ESCROW";
            p["outRef"] = orderId;
            string apiName = "api.queryTrackingResult";
            try
            {
                var jResult = JsonConvert.DeserializeObject(ApiHelper.DownloadString(currentShop, apiName, p)) as JObject;
                // null is returned both for an unsuccessful reply and for one without details.
                // Otherwise there is one result per detail, in reply order.
                if (CommonData.IsSuccess(jResult))
                {
                    var jDetails = jResult.Value<JArray>("details");
                    if (jDetails != null && jDetails.Count > 0)
                    {
                        var results = new LogisticsTrackingResult[jDetails.Count];
                        for (int i = 0; i < jDetails.Count; i++)
                        {
                            results[i] = GetLogisticsResult(jDetails[i]);
                        }
                        return results;
                    }
                }
                return null;
            }
            catch (AliApiException err)
            {
                throw new AliApiException(apiName, err.ErrorCode, err.ErrorMessage);
            }
        }
        /// <summary>
        /// Builds one tracking event. Its status is 已签收 (signed for) when status or eventDesc
        /// equals "Delivery" ignoring case, and 在途中 (in transit) otherwise. When
        /// ApiHelper.ConvertToBeijingTime returns null, the event time becomes default(DateTime).
        /// </summary>
        private LogisticsTrackingResult GetLogisticsResult(JToken jToken)
        {
            string eventDesc = jToken.Value<string>("eventDesc");
            DateTime? gmtEvent = ApiHelper.ConvertToBeijingTime(jToken.Value<string>("eventDate"));
            string currStatus = jToken.Value<string>("status");
            LogisticsTrackingStatus trackingStatus = LogisticsTrackingStatus.在途中;
            if (string.Compare(currStatus, "Delivery", true) == 0 || string.Compare(eventDesc, "Delivery", true) == 0)
            {
                trackingStatus = LogisticsTrackingStatus.已签收;
            }
            return new LogisticsTrackingResult(gmtEvent.HasValue ? gmtEvent.Value : default(DateTime), eventDesc, trackingStatus);
        }

        #region 转换方法

        /// <summary>
        /// Each converter maps an API status code to a Chinese display label. null and any unlisted
        /// code give 未知 (unknown), so an unexpected code never throws.
        /// </summary>
        private string FrozenStatusConverter(string frozenStatus)
        {
            switch (frozenStatus)
            {
                case "NO_FROZEN":
                    return "无冻结";
                case "IN_FROZEN":
                    return "冻结中";
                default:
                    return "未知";
            }
        }
        /// <summary>
        /// Also used for refundStatus in GenOrderDetail, so refund states share these labels.
        /// </summary>
        private string FundStatusConverter(string fundStatus)
        {
            switch (fundStatus)
            {
                case "NOT_PAY":
                    return "未付款";
                case "PAY_SUCCESS":
                    return "付款成功";
                case "WAIT_SELLER_CHECK":
                    return "卖家验款";
                default:
                    return "未知";
            }
        }
        private string IssueStatusConverter(string issueStatus)
        {
            switch (issueStatus)
            {
                case "NO_ISSUE":
                    return "无纠纷";
                case "IN_ISSUE":
                    return "纠纷中";
                case "END_ISSUE":
                    return "纠纷结束";
                default:
                    return "未知";
            }
        }
        private string LogisticsStatusConverter(string logisticsStatus)
        {
            switch (logisticsStatus)
            {
                case "WAIT_SELLER_SEND_GOODS":
                    return "等待卖家发货";
                case "SELLER_SEND_PART_GOODS":
                    return "卖家部分发货";
                case "SELLER_SEND_GOODS":
                    return "卖家已发货";
                case "BUYER_ACCEPT_GOODS":
                    return "买家已确认收货";
                case "NO_LOGISTICS":
                    return "没有物流流转信息";
                default:
                    return "未知";
            }
        }
        private string ReceiveStatusConverter(string receiveStatus)
        {
            switch (receiveStatus)
            {
                // "default" is a literal status code matched like the others, not the switch's
                // default branch.
                case "default":
                    return "初始值";
                case "received":
                    return "已经妥投";
                case "not_received":
                    return "没有妥投 ";
                case "suspected_received":
                    return "疑似妥投";
                default:
                    return "未知";
            }
        }

        #endregion
    }
}
