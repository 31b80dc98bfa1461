/*
 * Sends authenticated requests to the AliExpress open API, turns error replies into exceptions,
 * and offers a few value conversions. The public DownloadString and SmtUploadData overloads make
 * sure the shop has an access token, logging in when it is blank, add the token to the parameters
 * and build the URL through SmtApiHelper. They then hand off to a private GET or POST loop that
 * retries failed attempts, where GetResponseContent reads each reply and passes it to
 * HandleException. An UnauthorizedException skips those inner retries and reaches the public
 * method, which clears the shop's token and calls itself, so the next pass logs in again.
 */
using JSON.GTA.BLL;
using JSON.GTA.Entity;
using JSON.GTA.API.Contract;
using JSON.GTA.Exceptions;
using JSON.GTA.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.IO.Compression;

namespace JSON.GTA.MsOrderAPI
{
    /// <summary>
    /// 提供调用速卖通API接口相关的方法。
    /// </summary>
    public static class ApiHelper
    {
        /// <summary>
        /// zh-CN with user overrides, used only as the format provider when parsing Beijing-time
        /// strings.
        /// </summary>
        static readonly CultureInfo chineseCulture = new CultureInfo("zh-CN", true);
        /// <summary>
        /// Base for the millisecond timestamps in ConvertToDateTime(long). Its Kind is Unspecified,
        /// so results carry no time zone.
        /// </summary>
        private static readonly DateTime startDate = new DateTime(1970, 1, 1);

        /// <summary>
        /// 每个北京时间格式化文本格式
        /// </summary>
        private const string DateTimeFormatForBeijing = "yyyyMMddHHmmssfffzzz";
        /// <summary>
        /// 普通的日期时间格式化文本格式
        /// </summary>
        private const string DateTimeFormat = "yyyyMMddHHmmssfff";
        /// <summary>
        /// 授权通知回调URL
        /// </summary>
        public static string CallBackUrl
        {
            get
            {
                // Read from WebUtility on every access, with nothing cached here.
                return JSON.GTA.Utilities.WebUtility.ApiCallbackUri;
            }
        }

        /// <summary>
        /// 生成签名。
        /// </summary>
        /// <param name="parameter">待签名的字符串。</param>
        /// <param name="urlPath">URL路径。</param>
        /// <returns>签名字符串。</returns>
        public static string GetSignatur(string parameter, string urlPath = null)
        {
            List<string> paraList = new List<string>();
            // Builds the text to sign from the query pairs. For example,
            // "b=2&a=1&_aop_signature=X" with urlPath "p" gives the pieces "b2" and "a1", sorted
            // to "a1","b2", so "pa1b2" is signed.
            string[] pars = parameter.Split(new char[] { '&' });
            for (int i = 0; i < pars.Length; i++)
            {
                string[] arr = pars[i].Split(new char[] { '=' });
                // The signature parameter itself, matched ignoring case, is left out, so the
                // result does not depend on any signature already in the string.
                if (string.Compare(arr[0], "_aop_signature", true) == 0)
                {
                    continue;
                }
                // Key and value are joined with no separator. Concat over the split pieces also
                // drops any '=' inside a value.
                paraList.Add(string.Concat(arr));
            }

            // The ordinal sort compares character codes regardless of culture, so uppercase keys
            // sort before lowercase ones.
            paraList.Sort(StringComparer.Ordinal);

            string unSignString = "";
            if (!string.IsNullOrEmpty(urlPath))
            {
                unSignString = urlPath;
            }
            unSignString += string.Concat(paraList.ToArray());

            // The text is ASCII-encoded before hashing, so any non-ASCII character is hashed as
            // '?'.
            byte[] buffer = Encoding.ASCII.GetBytes(unSignString);
            HMACSHA1 hmacSha1 = new HMACSHA1(Encoding.ASCII.GetBytes("YOUR_APP_SECRET"));
            hmacSha1.ComputeHash(buffer);
            // The 20-byte HMAC-SHA1 hash becomes 40 uppercase hex characters once the dashes from
            // BitConverter are removed.
            return BitConverter.ToString(hmacSha1.Hash).Replace("-", string.Empty).ToUpper();
        }

        /// <summary>
        /// 向指定的API URL发送GET请求。
        /// </summary>
        /// <param name="currentShop">当前速卖通商铺。</param>
        /// <param name="methodName">API地址。</param>
        /// <param name="parameters">附加参数。</param>
        /// <param name="retryCount">出现授权错误时的重试次数。</param>
        /// <returns>字符串。</returns>
        /// <exception cref="AliApiException"></exception>
        /// <exception cref="UnauthorizedException">用户未授权或授权已过期。</exception>
        public static string DownloadString(MsShop currentShop, string methodName, Dictionary<string, string> parameters, int retryCount = 3)
        {
            // A login is attempted only when the token is blank. A failed login ends the call with
            // UnauthorizedException before any request is sent.
            if (string.IsNullOrWhiteSpace(currentShop.SAccessToken) && !MsShopBLL.Current.Login(currentShop))
            {
                throw new UnauthorizedException();
            }

            if (parameters == null)
            {
                parameters = new Dictionary<string, string>();
            }
            // The token is written into the caller's dictionary, so a dictionary passed in holds
            // access_token after the call. On a retry this entry is overwritten with the new
            // token.
            parameters["access_token"] = currentShop.SAccessToken;
            try
            {
                // retryCount serves twice: the inner loop uses it as the attempt limit for
                // ordinary failures, and the catch below uses it as the token-refresh budget.
                return DownloadString(SmtApiHelper.GenApiUri(methodName, parameters), retryCount);
            }
            catch (UnauthorizedException)
            {
                // After a 401 the token is cleared, so the recursive call goes through the login
                // step above and retries with a new token, at most retryCount times.
                if (retryCount <= 0)
                {
                    throw;
                }
                currentShop.SAccessToken = string.Empty;
                return DownloadString(currentShop, methodName, parameters, retryCount - 1);//递归调用一次，然后重新取AccessToken.
            }
        }

        /// <summary>
        /// 向指定的API URL发送GET请求。
        /// </summary>
        /// <param name="url">API地址。</param>
        /// <param name="retryCount">出现异常时的重试次数。</param>
        /// <returns>字符串。</returns>
        /// <exception cref="AliApiException"></exception>
        /// <exception cref="UnauthorizedException">用户未授权或授权已过期。</exception>
        private static string DownloadString(string url, int retryCount = 3)
        {
            // One counter is shared by hijack detections and all other failures.
            int failedCount = 0;
            while (true)
            {
                try
                {
                    // Redirects are not followed. The overall wait is 15 seconds and each read or
                    // write gets 5 seconds.
                    var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                    httpWebRequest.AllowAutoRedirect = false;
                    httpWebRequest.ReadWriteTimeout = 5000;
                    httpWebRequest.Timeout = 15000;
                    return GetResponseContent(httpWebRequest);
                }
                catch (UnauthorizedException)
                {
                    // Not retried here, because the same token would fail again. The public caller
                    // clears it so the next pass logs in.
                    throw;
                }
                catch (HijackedException)
                {
                    // Hijack detections stop at 3 failed attempts whatever retryCount is, but they
                    // add to the same counter as other errors.
                    failedCount++;
                    if (failedCount >= 3)
                    {
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    // For other errors retryCount is the total number of attempts. With 3 the
                    // third failure is thrown, and 0 or 1 allow a single attempt.
                    failedCount++;
                    if (failedCount >= retryCount)
                    {
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// 以指定的内容类型，向指定的URL发送POST请求。
        /// </summary>
        /// <param name="currentShop">当前速卖通商铺。</param>
        /// <param name="methodName">API接口地址。</param>
        /// <param name="parameters">附加参数。</param>
        /// <param name="datas">待提交的数据。</param>
        /// <param name="retryCount">出现授权错误时的重试次数。</param>
        /// <returns>API响应的结果数据。</returns>
        /// <exception cref="AliApiException"></exception>
        /// <exception cref="UnauthorizedException">用户未授权或授权已过期。</exception>
        public static string SmtUploadData(MsShop currentShop, string methodName, Dictionary<string, string> parameters, byte[] datas, int retryCount)
        {
            // Sends raw bytes as application/octet-stream. The parameters, token included, travel
            // in the URL, and token handling matches DownloadString.
            if (string.IsNullOrWhiteSpace(currentShop.SAccessToken) && !MsShopBLL.Current.Login(currentShop))
            {
                throw new UnauthorizedException();
            }
            if (parameters == null)
            {
                parameters = new Dictionary<string, string>();
            }
            parameters["access_token"] = currentShop.SAccessToken;
            try
            {
                return UploadData(SmtApiHelper.GenApiUri(methodName, parameters), datas, "application/octet-stream", retryCount);
            }
            catch (UnauthorizedException)
            {
                if (retryCount <= 0)
                {
                    throw;
                }
                currentShop.SAccessToken = string.Empty;
                return SmtUploadData(currentShop, methodName, parameters, datas, retryCount - 1);//递归调用一次，然后重新取AccessToken.
            }
        }


        /// <summary>
        /// 以NameValueCollection的方式,向指定的URL发送POST请求。
        /// </summary>
        /// <param name="currentShop">当前速卖通商铺。</param>
        /// <param name="methodName">API接口地址。</param>
        /// <param name="parameters">附加参数。</param>
        /// <param name="retryCount">出现授权错误时的重试次数。</param>
        /// <returns>API响应的结果数据。</returns>
        /// <exception cref="AliApiException"></exception>
        /// <exception cref="UnauthorizedException">用户未授权或授权已过期。</exception>
        public static string SmtUploadData(MsShop currentShop, string methodName, Dictionary<string, string> parameters, int retryCount)
        {
            if (string.IsNullOrWhiteSpace(currentShop.SAccessToken) && !MsShopBLL.Current.Login(currentShop))
            {
                throw new UnauthorizedException();
            }
            if (parameters == null)
            {
                parameters = new Dictionary<string, string>();
            }
            parameters["access_token"] = currentShop.SAccessToken;
            try
            {
                // Form variant: the URL names only the method, and SmtApiHelper.GenParameters
                // turns the parameters, token included, into the UTF-8 request body.
                return UploadData(SmtApiHelper.GenApiUri(methodName), Encoding.UTF8.GetBytes(SmtApiHelper.GenParameters(methodName, parameters)), "application/x-www-form-urlencoded", retryCount);
            }
            catch (UnauthorizedException)
            {
                if (retryCount <= 0)
                {
                    throw;
                }
                currentShop.SAccessToken = string.Empty;
                return SmtUploadData(currentShop, methodName, parameters, retryCount - 1); //递归调用一次，然后重新取AccessToken.
            }
        }

        /// <summary>
        /// 以指定的ContentType，向指定的URL发送POST请求。
        /// </summary>
        /// <param name="url">API接口地址。</param>
        /// <param name="datas">待提交的数据。</param>
        /// <param name="contentType">内容类型。</param>
        /// <param name="retryCount">出现异常时的重试次数。</param>
        /// <returns>API响应的结果文本。</returns>
        /// <exception cref="AliApiException">系统级错误。</exception>
        /// <exception cref="UnauthorizedException">用户未授权或授权已过期。</exception>
        private static string UploadData(string url, byte[] datas, string contentType, int retryCount)
        {
            int failedCount = 0;
            while (true)
            {
                try
                {
                    // A null or empty url is thrown inside the try, so the general handler catches
                    // it and counts it as a failed attempt like any other error.
                    if (string.IsNullOrEmpty(url))
                    {
                        throw new ArgumentNullException("url");
                    }
                    HttpWebRequest httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
                    httpWebRequest.AllowAutoRedirect = false;
                    httpWebRequest.Method = "POST";
                    httpWebRequest.Accept = "*/*";
                    httpWebRequest.KeepAlive = true;
                    httpWebRequest.ContentType = contentType;
                    httpWebRequest.Credentials = CredentialCache.DefaultCredentials;

                    // The whole body is written and the request stream closed before the response
                    // is requested.
                    using (var stream = httpWebRequest.GetRequestStream())
                    {
                        stream.Write(datas, 0, datas.Length);
                        stream.Close();
                        return GetResponseContent(httpWebRequest);
                    }
                }
                catch (UnauthorizedException)
                {
                    throw;
                }
                catch (HijackedException)
                {
                    failedCount++;
                    if (failedCount >= 3)
                    {
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    failedCount++;
                    if (failedCount >= retryCount)
                    {
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// 获取响应的字符串。
        /// </summary>
        /// <param name="request">HTTP请求。</param>
        /// <returns>响应的字符串。</returns>
        private static string GetResponseContent(HttpWebRequest request)
        {
            try
            {
                // The response is disposed after reading. Its body is always decoded as UTF-8,
                // whatever charset the response declares.
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    // AppUtility.CheckIsHijacked inspects the response before its body is read.
                    AppUtility.CheckIsHijacked(response);
                    using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        string result = reader.ReadToEnd();
                        // Even a normal status can carry an error payload, so the body is
                        // inspected, and a reply that raises nothing is returned unchanged.
                        HandleException(result);
                        return result;
                    }
                }
            }
            catch (WebException wex)
            {
                // For HTTP error statuses the body is read too. An empty body rethrows the
                // WebException, an error payload raises whatever HandleException throws, and any
                // other body is thrown as AliApiException holding the raw text.
                if (wex.Response != null)
                {
                    using (var reader = new StreamReader(wex.Response.GetResponseStream(), Encoding.UTF8))
                    {
                        var result = reader.ReadToEnd();
                        if (string.IsNullOrWhiteSpace(result))
                        {
                            throw wex;
                        }
                        HandleException(result);
                        throw new AliApiException(string.Empty, result);
                    }
                }
                // Without any response, such as a timeout or connection failure, the WebException
                // propagates to the retry loop.
                throw wex;
            }
        }

        /// <summary>
        /// 检查调用结果，并从中提取异常。
        /// </summary>
        /// <param name="result">调用结果。</param>
        /// <exception cref="AliApiException">接口级错误。</exception>
        /// <exception cref="UnauthorizedException">用户未授权或授权已过期。</exception>
        private static void HandleException(string result)
        {
            if (string.IsNullOrWhiteSpace(result))
            {
                // An empty or blank reply is always an error, with empty code and message.
                throw new AliApiException(string.Empty, string.Empty);
            }
            // The flag must appear exactly as "success":true or "isSuccess":true with no spaces.
            // When neither is present and no error code is found either, the method returns and
            // the reply is treated as a normal result.
            if (!Regex.IsMatch(result, @"""(success|isSuccess)"":true"))
            {
                // The code may be quoted or bare digits, so "error_code":"15" and "errorCode":15
                // both give 15.
                var match = Regex.Match(result, @"""(errorCode|error_code)"":(""[^""]*""|[0-9]*)");
                if (match.Success)
                {
                    string code = match.Groups[2].Value.Trim('"');
                    string message = null;
                    // A 401 code becomes UnauthorizedException, which leads the public methods to
                    // clear the token and log in again.
                    if (code == "401")
                    {
                        throw new UnauthorizedException();
                    }
                    // The message comes from error_message or memo, then is HTML-decoded and
                    // trimmed.
                    match = Regex.Match(result, @"""(error_message|memo)"":""([^""]*)""");
                    if (match.Success)
                    {
                        message = HttpUtility.HtmlDecode(match.Groups[2].Value).Trim();
                        // For example, code "500" with message "API_EXCEPTION:-18|no address"
                        // gives code "-18" and message "no address". The prefix is compared
                        // ignoring case, and without a ':' followed later by a '|' the message is
                        // kept whole.
                        if (code == "500" && !string.IsNullOrWhiteSpace(message))
                        {
                            int index = message.IndexOf(':');
                            int index2 = message.IndexOf('|');
                            if (index > 0 && index2 > index
                                && string.Compare(message.Substring(0, index), "API_EXCEPTION", true) == 0)
                            {
                                index++;
                                code = message.Substring(index, index2 - index);
                                message = message.Substring(index2 + 1);
                            }
                        }
                    }
                    if (string.IsNullOrEmpty(message))
                    {
                        // Without a readable message, the whole reply text becomes the message.
                        message = result;
                    }
                    throw new AliApiException(code, message);
                }
            }
        }

        /// <summary>
        /// 把字符串转换成北京时间如果转换不成功返回null
        /// </summary>
        internal static DateTime? ConvertToBeijingTime(string dateString)
        {
            DateTime result;
            // Needs the 17-digit stamp followed by an offset. A blank or non-matching string gives
            // null instead of throwing. Because an offset is parsed and no style flag is set, the
            // value is converted to the machine's local time.
            if (!string.IsNullOrWhiteSpace(dateString) && DateTime.TryParseExact(dateString, DateTimeFormatForBeijing, chineseCulture, DateTimeStyles.None, out result))
            {
                return result;
            }
            return null;
        }


        /// <summary>
        /// 把字符串转换成本地时间
        /// </summary>
        internal static DateTime? ConvertToDateTime(string dateString)
        {
            if (!string.IsNullOrWhiteSpace(dateString))
            {
                // Only the first 17 characters (yyyyMMddHHmmssfff) are parsed, with the current
                // culture, so a trailing offset is ignored and no time-zone conversion happens. A
                // shorter or non-matching string throws instead of returning null.
                return DateTime.ParseExact(dateString.Substring(0, 17), DateTimeFormat, null);
            }
            return null;
        }

        internal static DateTime ConvertToDateTime(long value)
        {
            // Adds value milliseconds to startDate: 86,400,000 gives one day after it, and a
            // negative value goes before it.
            return startDate.AddMilliseconds(value);
        }

        /// <summary>
        /// Extension on any object: a non-null value becomes its trimmed ToString text, and null
        /// gives defaultValue, which may itself be null.
        /// </summary>
        public static string ToValue(this object param, string defaultValue = null)
        {
            if (param != null)
            {
                return param.ToString().Trim();
            }
            if (defaultValue != null)
            {
                return defaultValue;
            }

            return null;
        }
    }
}
