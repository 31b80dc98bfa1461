/*
 * Sends, lists and uploads messaging data for a shop through ApiHelper calls, exposing one shared
 * instance through Current. AddMessage and the two query methods build a string dictionary of call
 * parameters and pass it with the shop to ApiHelper. They then turn the returned JSON into a bool
 * or an array of MsOrderMessage, and both queries share ParseMsgDetailResult. Every public call
 * catches AliApiException and throws a new one tagged with its own api name; AddMessage and
 * UploadTempImage also replace known error codes with fixed texts. UploadTempImage downloads the
 * image, converts it to JPEG when it is not GIF, PNG or JPEG, and retries failed uploads.
 */
using System;
using System.Collections.Generic;
using System.Web;
using JSON.GTA.API.Contract;
using JSON.GTA.BLL;
using JSON.GTA.Entity;
using JSON.GTA.Exceptions;
using JSON.GTA.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JSON.GTA.MsOrderAPI
{
    public class AliMessageApi : IMsMessageApi
    {
        private const string DefaultImageExtensionName = ".jpg";

        /// <summary>
        /// Created once when the type is initialised; the class has only const and static fields,
        /// so callers can share this one instance.
        /// </summary>
        private static readonly AliMessageApi _current = new AliMessageApi();

        public static AliMessageApi Current
        {
            get { return _current; }
        }

        /// <summary>
        /// Returns true only on a successful reply and otherwise throws, so callers never receive
        /// false from this method.
        /// </summary>
        public bool AddMessage(MsShop shop, MsMessageCondition message)
        {
            const string apiName = "api.addMsg";
            // A null message is rejected before the try block, so this exception reaches the
            // caller with an empty error code and is never passed through the code mapping below.
            if (message == null)
            {
                throw new AliApiException(apiName, string.Empty, "留言内容不能为空");
            }
            try
            {
                var apiCallParams = new Dictionary<string, string>();
                // channelId is sent only when it has text, while buyerId, content and msgSources
                // are always added, even when their values are null.
                if (!string.IsNullOrEmpty(message.ChannelId))
                {
                    apiCallParams.Add("channelId", message.ChannelId);
                }
                apiCallParams.Add("buyerId", message.BuyerId);
                apiCallParams.Add("content", message.Content);
                apiCallParams.Add("msgSources", MsgSourcesConverter(message.MsgSources));
                // imgPath is skipped for null, empty or whitespace-only paths, a stricter test
                // than the one used for channelId.
                if (!string.IsNullOrWhiteSpace(message.ImageUrl))
                {
                    apiCallParams.Add("imgPath", message.ImageUrl);
                }
                var result = ApiHelper.SmtUploadData(shop, apiName, apiCallParams, 1);
                // GetResult runs inside the try, so the AliApiException it throws for an
                // unsuccessful reply is also handled by the catch below.
                return GetResult(result);
            }
            catch (AliApiException exception)
            {
                string errorMessage;
                // Each code from 9001 to 9043 is swapped for a fixed message, and any other code
                // keeps the message it came with. Either way the exception is rethrown with this
                // api name and the original code, so callers can still switch on ErrorCode.
                switch (exception.ErrorCode)
                {
                    case "9001":
                        errorMessage = "参数错误";
                        break;
                    case "9002":
                        errorMessage = "sellerAdminSeq值校验不成功";
                        break;
                    case "9003":
                        errorMessage = "msgSources校验不成功";
                        break;
                    case "9004":
                        errorMessage = "queryType校验不成功";
                        break;
                    case "9005":
                        errorMessage = "senderMemberSeq校验不成功";
                        break;
                    case "9006":
                        errorMessage = "receiverMemberSeq校验不成功";
                        break;
                    case "9007":
                        errorMessage = "messageType校验不成功";
                        break;
                    case "9008":
                        errorMessage = "msgFrom校验不成功";
                        break;
                    case "9009":
                        errorMessage = "msgSources校验不成功";
                        break;
                    case "9010":
                        errorMessage = "haveFile校验不成功";
                        break;
                    case "9011":
                        errorMessage = "留言图片路径校验不成功";
                        break;
                    case "9012":
                        errorMessage = "留言内容校验不成功";
                        break;
                    case "9013":
                        errorMessage = "留言内容不能含有html";
                        break;
                    case "9014":
                        errorMessage = "留言内容超出长度大小限制";
                        break;
                    case "9015":
                        errorMessage = "留言内容不能包含中文(但可以包含中文标点)";
                        break;
                    case "9016":
                        errorMessage = "aliId校验不成功";
                        break;
                    case "9017":
                        errorMessage = "不能给自已发站内信";
                        break;
                    case "9018":
                        errorMessage = "根据seq查询发送者不存在";
                        break;
                    case "9019":
                        errorMessage = "根据seq查询接收者不存在";
                        break;
                    case "9020":
                        errorMessage = "会员类型出错，既不是buyer,也不是seller（目前不会存在）";
                        break;
                    case "9021":
                        errorMessage = "查询产品信息时无此产品";
                        break;
                    case "9022":
                        errorMessage = "执行sql失败";
                        break;
                    case "9023":
                        errorMessage = "relationId校验不成功";
                        break;
                    case "9024":
                        errorMessage = "根据relationId查询不到关系";
                        break;
                    case "9025":
                        errorMessage = "typeId校验不成功";
                        break;
                    case "9026":
                        errorMessage = "buyerAdminSeq校验不成功";
                        break;
                    case "9027":
                        errorMessage = "参数不匹配(请检查是否msg_source与query_type设置有误!)";
                        break;
                    case "9028":
                        errorMessage = "搜索关键字不符合规范要求!";
                        break;
                    case "9029":
                        errorMessage = "搜索引擎异常!";
                        break;
                    case "9030":
                        errorMessage = "当前登录者账号不存在!";
                        break;
                    case "9031":
                        errorMessage = "你没有权限对此订单进行留言!";
                        break;
                    case "9032":
                        errorMessage = "该订单不存在!";
                        break;
                    case "9033":
                        errorMessage = "买家账号不存在!";
                        break;
                    case "9034":
                        errorMessage = "发送频率过高!";
                        break;
                    case "9035":
                        errorMessage = "你没有权限对此用户发送站内信";
                        break;
                    case "9036":
                        errorMessage = "没有找到相对应的站内信关系或你无权对此关系设置已读";
                        break;
                    case "9037":
                        errorMessage = "无法找到此订单相关信息!";
                        break;
                    case "9038":
                        errorMessage = "你无权对此订单相关留言设置已读!";
                        break;
                    case "9039":
                        errorMessage = "你是平台卖家不能对卖家发送站内信!";
                        break;
                    case "9040":
                        errorMessage = "你是平台买家不能对买家发送站内信!";
                        break;
                    case "9041":
                        errorMessage = "站内信类型有误(stor/product/member类型不能以卖家身份首先发送给买家)!";
                        break;
                    case "9042":
                        errorMessage = "订单号与会员账号不匹配!";
                        break;
                    case "9043":
                        errorMessage = "已被对方设为黑名单，发送失败";
                        break;
                    default:
                        errorMessage = exception.ErrorMessage;
                        break;
                }
                throw new AliApiException(apiName, exception.ErrorCode, errorMessage);
            }
        }

        /// <summary>
        /// Accepts a reply only when its top-level result object has isSuccess set to true. A
        /// missing result or a false flag throws an AliApiException carrying the raw reply text
        /// instead of returning false.
        /// </summary>
        private static bool GetResult(string result)
        {
            var o = JsonConvert.DeserializeObject<JObject>(result);
            var resultProperty = o["result"];
            if (resultProperty != null)
            {
                var isSuccess = resultProperty.Value<bool>("isSuccess");
                if (isSuccess)
                {
                    return true;
                }
            }
            throw new AliApiException(string.Empty, result);
        }

        /// <summary>
        /// MessageCenter maps to message_center; every other MessageSources value falls through to
        /// order_msg.
        /// </summary>
        public string MsgSourcesConverter(MessageSources sources)
        {
            if (sources == MessageSources.MessageCenter)
            {
                return "message_center";
            }
            return "order_msg";
        }

        /// <summary>
        /// Returns null rather than throwing when the reply cannot be read into messages, because
        /// ParseMsgDetailResult turns element errors into a null result.
        /// </summary>
        public MsOrderMessage[] QueryMsgDetailList(MsShop shop, MsMessageCondition condition)
        {
            const string apiName = "api.queryMsgDetailList";
            // The parameters are built outside the try, so a null condition raises an unwrapped
            // NullReferenceException; channelId is added even when it is null.
            var apiCallParams = new Dictionary<string, string>
                {
                    {"currentPage", condition.CurrentPage.ToString()},
                    {"pageSize", condition.PageSize.ToString()},
                    {"channelId", condition.ChannelId},
                    {"msgSources", MsgSourcesConverter(condition.MsgSources)},
                };
            try
            {
                var result = ApiHelper.DownloadString(shop, apiName, apiCallParams, 3);
                return ParseMsgDetailResult(shop, result);
            }
            catch (AliApiException exception)
            {
                // Only the api name changes here; the error code and message are kept as received.
                throw new AliApiException(apiName, exception.ErrorCode, exception.ErrorMessage);
            }
        }

        /// <summary>
        /// Reads the reply's result array into MsOrderMessage objects, one per element and in the
        /// same order. Any exception inside the try, such as a missing result array or an unknown
        /// messageType, makes the whole call return null, so one bad element discards the whole
        /// page. Invalid JSON still throws, because deserialization sits outside the try.
        /// </summary>
        private static MsOrderMessage[] ParseMsgDetailResult(MsShop currentShop, string result)
        {
            var rootResult = JsonConvert.DeserializeObject<JObject>(result);
            try
            {
                var resultProperty = rootResult["result"] as JArray;
                // The array size comes from the reply, so an empty result array gives an empty
                // array rather than null.
                var messages = new MsOrderMessage[resultProperty.Count];
                for (int i = 0; i < resultProperty.Count; i++)
                {
                    var id = resultProperty[i].Value<long>("id");
                    var time = ApiHelper.ConvertToDateTime(resultProperty[i].Value<long>("gmtCreate"));
                    var senderName = resultProperty[i].Value<string>("senderName");
                    MessageType type;
                    // The name is matched against MessageType ignoring case, so a differently
                    // cased name still matches; Enum.TryParse also accepts a numeric string.
                    if (!Enum.TryParse(resultProperty[i].Value<string>("messageType"), true, out type))
                    {
                        // This exception is caught by this method's own catch and becomes a null
                        // return for the whole list.
                        throw new Exception("无法解析messageType=" + resultProperty[i].Value<string>("messageType"));
                    }
                    var content = resultProperty[i].Value<string>("content");
                    var typeId = resultProperty[i].Value<long>("typeId");
                    // An absent filePath leaves filePaths null; each present element's sPath,
                    // mPath and lPath strings go into one MsgFilePath at the same index.
                    var filePath = resultProperty[i].Value<JArray>("filePath");
                    MsgFilePath[] filePaths;
                    if (filePath != null)
                    {
                        filePaths = new MsgFilePath[filePath.Count];
                        for (int j = 0; j < filePath.Count; j++)
                        {
                            var sPath = filePath[j].Value<string>("sPath");
                            var mPath = filePath[j].Value<string>("mPath");
                            var lPath = filePath[j].Value<string>("lPath");
                            filePaths[j] = new MsgFilePath(sPath, mPath, lPath);
                        }
                    }
                    else
                    {
                        filePaths = null;
                    }

                    // An absent summary gives a null MsgSummary. A present one has its six strings
                    // read, and the summary's own senderName is kept apart from the message's
                    // senderName.
                    var summary = resultProperty[i].Value<JToken>("summary");
                    MsgSummary messageSummary;
                    if (summary != null)
                    {
                        var productName = summary.Value<string>("productName");
                        var productImageUrl = summary.Value<string>("productImageUrl");
                        var productDetailUrl = summary.Value<string>("productDetailUrl");
                        var orderUrl = summary.Value<string>("orderUrl");
                        var summarySenderName = summary.Value<string>("senderName");
                        var receiverName = summary.Value<string>("receiverName");
                        messageSummary = new MsgSummary(productName, productImageUrl, productDetailUrl, orderUrl, summarySenderName, receiverName);
                    }
                    else
                    {
                        messageSummary = null;
                    }
                    messages[i] = new MsOrderMessage(currentShop, id, time, senderName, type, content, typeId, filePaths, messageSummary);
                }
                return messages;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Follows the same flow as QueryMsgDetailList but sends buyerId and sellerId instead of
        /// channelId and msgSources. It also shares the null result on an unreadable reply.
        /// </summary>
        public MsOrderMessage[] QueryMsgDetailListByBuyerId(MsShop currentShop, MsMessageCondition condition)
        {
            const string apiName = "api.queryMsgDetailListByBuyerId";
            var apiCallParams = new Dictionary<string, string>
                {
                    {"currentPage", condition.CurrentPage.ToString()},
                    {"pageSize", condition.PageSize.ToString()},
                    {"buyerId", condition.BuyerId},
                    {"sellerId", condition.SellerId},
                };
            try
            {
                var result = ApiHelper.DownloadString(currentShop, apiName, apiCallParams, 3);
                return ParseMsgDetailResult(currentShop, result);
            }
            catch (AliApiException exception)
            {
                throw new AliApiException(apiName, exception.ErrorCode, exception.ErrorMessage);
            }
        }

        /// <summary>
        /// Returns the url field of a successful upload reply; the upload name is imageName with
        /// .jpg appended.
        /// </summary>
        public string UploadTempImage(MsShop currentShop, string imageURL, string imageName)
        {
            var apiCallParams = new Dictionary<string, string> { { "srcFileName", imageName + DefaultImageExtensionName } };
            var apiName = "api.uploadTempImage";
            FileType fileType;
            // The image is fetched once up front, and ConverterImage leaves GIF, PNG and JPEG
            // bytes as they are and converts anything else to JPEG.
            byte[] datas = ConverterImage(ImageUtility.DownloadImage(imageURL), out fileType);
            // The 08110006 path and the generic catch share tryCount, so both kinds of failure use
            // the same three attempts. For example, one 08110006 followed by two download errors
            // ends with the second download error rethrown.
            int tryCount = 0;
            while (true)
            {
                try
                {
                    var result = ApiHelper.SmtUploadData(currentShop, apiName, apiCallParams, datas, 1);
                    // An empty reply becomes an AliApiException with an empty code, which the
                    // catch below rethrows with the same message through the default branch.
                    if (string.IsNullOrEmpty(result))
                    {
                        throw new AliApiException(apiName, string.Empty, string.Format("上传图片{0}({1})出现未知错误", imageName, imageURL));
                    }
                    var resultMessage = JsonConvert.DeserializeObject(result) as JObject;
                    // IsSuccess accepts either a success or an isSuccess flag in the reply.
                    if (resultMessage.IsSuccess())
                    {
                        return resultMessage.Value<string>("url");
                    }
                    throw new AliApiException(apiName, string.Empty, string.Format("上传图片({0})失败，请重试", imageURL));
                }
                catch (AliApiException exception)
                {
                    string errorMessage;
                    // Known image error codes get fixed messages, and every branch except a
                    // retried 08110006 ends in a new AliApiException with this api name.
                    switch (exception.ErrorCode)
                    {
                        case "08400003":
                            errorMessage = "未提供图片的二进制数据流。";
                            break;
                        case "08400001":
                            errorMessage = "图片的格式不对，系统只支持jpg/png/gif三种格式的图片。";
                            break;
                        case "08400005":
                            errorMessage = "提供的图片二进制数据有安全风险，无法上传。";
                            break;
                        case "08001998":
                            errorMessage = "读取图片的尺寸信息失败。";
                            break;
                        case "08009999":
                            errorMessage = "系统未知异常。";
                            break;
                        // On this code the image is downloaded again and force-converted to JPEG,
                        // then the upload is retried. This path counts in tryCount, so the third
                        // 08110006 response is thrown with its own message.
                        case "08110006":
                            if (++tryCount < 3)
                            {
                                // A failure in this re-download or conversion escapes the method
                                // directly, because it happens inside a catch clause and not
                                // inside the try.
                                datas = ImageUtility.ConvertImageFormatTo(ImageUtility.DownloadImage(imageURL), FileType.Jpg, true);
                                continue;
                            }
                            errorMessage = exception.ErrorMessage;
                            break;
                        default:
                            errorMessage = exception.ErrorMessage;
                            break;
                    }
                    throw new AliApiException(apiName, exception.ErrorCode, errorMessage);
                }
                catch
                {
                    // Reached only for failures other than AliApiException, such as download or
                    // parsing errors. The AliApiException thrown from the clause above skips this
                    // clause, because an exception raised inside one catch clause is not caught by
                    // its sibling clauses. The first two such failures loop back and retry, and
                    // the third rethrows the original exception.
                    if (++tryCount >= 3)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Detects the file type from the bytes themselves and reports it through fileType, which
        /// becomes Jpg whenever a conversion takes place.
        /// </summary>
        private static byte[] ConverterImage(byte[] datas, out FileType fileType)
        {
            fileType = FileUtility.GetFileType(datas);
            if (fileType != FileType.Gif && fileType != FileType.Png && fileType != FileType.Jpg)
            {
                datas = ImageUtility.ConvertImageFormatTo(datas, FileType.Jpg, false);
                fileType = FileType.Jpg;
            }
            return datas;
        }
    }
}
