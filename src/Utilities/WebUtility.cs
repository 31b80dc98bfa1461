using System.Diagnostics;

namespace JSON.GTA.Utilities
{
    /// <summary>
    /// Web settings of the app and the system browser.
    /// </summary>
    public static class WebUtility
    {
        /// <summary>
        /// The redirect URI registered for the app; set it to the app's own.
        /// </summary>
        public static string ApiCallbackUri { get; set; } = "YOUR_CALLBACK_URI";

        /// <summary>
        /// Opens the URL in the system's browser.
        /// </summary>
        public static void OpenUrl(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
