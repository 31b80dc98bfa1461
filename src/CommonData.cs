/*
 * Holds shared constants and helpers for reading reply flags, escaping strings for JavaScript and
 * parsing compact timestamps.
 */
using System;
using System.Web;
using Newtonsoft.Json.Linq;

namespace JSON.GTA.MsOrderAPI
{
   internal static class CommonData
    {
        public const int DefaultRequestTimeout = 10000;
        public const int UploadFileNameMaxLength = 256;

        /// <summary>
        /// True when either the success or the isSuccess flag is true, so replies using either
        /// field name count as successful.
        /// </summary>
        public static bool IsSuccess(this JObject jObject)
        {
            if (jObject.Value<bool>("success") || jObject.Value<bool>("isSuccess"))
            {
                return true;
            }
            return false;
        }

        internal static string JavaScriptStringEncode(string value)
        {
            return HttpUtility.JavaScriptStringEncode(value).Replace("\u00A0", " ").Replace("&", "\\u0026");
        }

        internal static DateTime? ParseDateTime(string value)
        {
            DateTime time;
            // Needs more than 17 characters and parses only the first 17 as year through
            // milliseconds, so a value of exactly 17 characters returns null.
            if (value != null && value.Length > 17 && DateTime.TryParseExact(value.Substring(0, 17), "yyyyMMddHHmmssfff", null, System.Globalization.DateTimeStyles.None, out time))
            {
                return time;
            }
            return null;
        }
    }
}
