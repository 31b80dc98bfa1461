using System;
using System.Collections.Generic;
using System.Linq;

namespace JSON.GTA.MsOrderAPI
{
    /// <summary>
    /// Builds the signed URLs and parameters of the marketplace's API gateway.
    /// </summary>
    public static class SmtApiHelper
    {
        /// <summary>
        /// The gateway's "openapi/" root, ending in a slash.
        /// </summary>
        public static string GatewayUrl { get; set; } = "https://gw.api.alibaba.com/openapi/";

        /// <summary>
        /// The API's URL: GatewayUrl + "param2/1/aliexpress.open/" + methodName + "/" + app key.
        /// </summary>
        public static string GenApiUri(string methodName)
        {
            return GatewayUrl + GenUrlPath(methodName);
        }

        /// <summary>
        /// The API's URL with the signed parameters as its query.
        /// </summary>
        public static string GenApiUri(string methodName, Dictionary<string, string> parameters)
        {
            return GenApiUri(methodName) + "?" + GenParameters(methodName, parameters);
        }

        /// <summary>
        /// The parameters URL-encoded as k=v joined by &amp;, then _aop_signature over the same
        /// pairs unencoded and the API's URL path.
        /// </summary>
        public static string GenParameters(string methodName, Dictionary<string, string> parameters)
        {
            var signature = ApiHelper.GetSignatur(string.Join("&", parameters.Select(p => p.Key + "=" + p.Value)), GenUrlPath(methodName));
            return string.Join("&", parameters.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)))
                + "&_aop_signature=" + signature;
        }

        private static string GenUrlPath(string methodName)
        {
            return "param2/1/aliexpress.open/" + methodName + "/" + AliShopLoginApi.CLIENT_ID;
        }
    }
}
