using System.Net;
using JSON.GTA.Exceptions;

namespace JSON.GTA.Utilities
{
    /// <summary>
    /// Checks on the answers of the marketplace's API.
    /// </summary>
    public static class AppUtility
    {
        /// <summary>
        /// API requests follow no redirects, so a redirect answer means the request was hijacked.
        /// </summary>
        /// <exception cref="HijackedException">The answer is a redirect (3xx).</exception>
        public static void CheckIsHijacked(HttpWebResponse response)
        {
            int status = (int)response.StatusCode;
            if (status >= 300 && status < 400)
            {
                throw new HijackedException();
            }
        }
    }
}
