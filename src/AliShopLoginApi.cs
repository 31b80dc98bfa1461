/*
 * Runs the authorization-code login for a marketplace shop. OpenAuthorizeUrl opens a signed
 * authorization page in the browser with ApiHelper.CallBackUrl as the redirect target. Authorize
 * takes the returned code, trades it at the token endpoint for tokens, and returns them in a new
 * MsShop. The client id and secret constants serve both steps. Refreshing and validating
 * authorization are not supported and throw.
 */
using JSON.GTA.API.Contract;
using JSON.GTA.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace JSON.GTA.MsOrderAPI
{
    public class AliShopLoginApi : IMsShopLoginApi
    {
        internal const string CLIENT_ID = "YOUR_CLIENT_ID";
        internal const string CLIENT_SECRET = "YOUR_CLIENT_SECRET";

        public void OpenAuthorizeUrl()
        {
            var parameters = string.Format("client_id={0}&site=aliexpress&redirect_uri={1}&state=json",
                CLIENT_ID, ApiHelper.CallBackUrl);
            // The signature from ApiHelper.GetSignatur covers exactly the parameter string placed
            // in the URL, so both must be built from the same text.
            var url= "http://authhz.alibaba.com/auth/authorize.htm?" + parameters + string.Format("&_aop_signature={0}", ApiHelper.GetSignatur(parameters, null));
            JSON.GTA.Utilities.WebUtility.OpenUrl(url);
        }

        public MsShop Authorize(string authorizeCode)
        {
            HttpWebRequest request = WebRequest.Create(SmtApiHelper.GatewayUrl + "http/1/system.oauth2/getToken/" + CLIENT_ID) as HttpWebRequest;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            // The placeholders are used out of order: {3} is the callback URL and {2} is the
            // authorization code.
            var strData = string.Format("grant_type=authorization_code&need_refresh_token=true&client_id={0}&client_secret={1}&redirect_uri={3}&code={2}",
                    CLIENT_ID, CLIENT_SECRET, authorizeCode, ApiHelper.CallBackUrl);
            //POST数据
            byte[] dataArray = Encoding.Default.GetBytes(strData);

            // The form body must be fully written and the stream closed before GetResponse sends
            // the request.
            using (var stream = request.GetRequestStream()) stream.Write(dataArray, 0, dataArray.Length);
            //接收返回的数据
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    var shop = new MsShop();
                    // A response without refresh_token, access_token or resource_owner is an
                    // authorization failure rather than a partial shop.
                    var obj = JsonConvert.DeserializeObject(reader.ReadToEnd()) as JObject;
                    if (obj == null || obj["refresh_token"] == null || obj["access_token"] == null || obj["resource_owner"] == null)
                    {
                        throw new UnauthorizedException();
                    }
                    // The tokens and resource_owner are stored as strings in SRefreshToken,
                    // SAccessToken and SIdentity.
                    shop.SRefreshToken = obj["refresh_token"].ToString();
                    shop.SAccessToken = obj["access_token"].ToString();
                    shop.SIdentity = obj["resource_owner"].ToString();
                    return shop;
                }
            }
        }
        public bool RefreshAuthorize(MsShop shop)
        {
            throw new NotSupportedException();
        }
        public bool ValidationAuthorizeCode(MsShop shop)
        {
            throw new NotSupportedException();
        }
    }
}
