using System;
using System.Globalization;
using System.IO;
using JSON.GTA.API.Contract;
using SmtGateway;
using Xunit;

namespace JSON.GTA.MsOrderAPI.Tests
{
    /// <summary>
    /// Starts the gateway stand-in in-process on a free port and points the library at it.
    /// </summary>
    public class GatewayFixture : IDisposable
    {
        public const string SellerCode = "code-cn1001shop";
        public const string SellerWithoutAgreementCode = "code-cn2002shop";

        public GatewayFixture()
        {
            Server = new GatewayServer(Path.Combine(AppContext.BaseDirectory, "data.json"));
            Server.Start(0);
            SmtApiHelper.GatewayUrl = Server.GatewayUrl;
        }

        public GatewayServer Server { get; private set; }

        public MsShop SignIn(string code = SellerCode)
        {
            return new AliShopLoginApi().Authorize(code);
        }

        /// <summary>
        /// Writes the content to a temporary file and gives its file URL.
        /// </summary>
        public static string FileUrl(byte[] content)
        {
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, content);
            return new Uri(path).AbsoluteUri;
        }

        /// <summary>
        /// Runs the action with the named culture as the current one.
        /// </summary>
        public static void InCulture(string name, Action action)
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(name);
            try
            {
                action();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    [CollectionDefinition("Gateway")]
    public class GatewayCollection : ICollectionFixture<GatewayFixture>
    {
    }
}
