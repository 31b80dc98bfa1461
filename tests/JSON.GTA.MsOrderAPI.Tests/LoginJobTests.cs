using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using JSON.GTA.API.Contract;
using JSON.GTA.Entity;
using JSON.GTA.Exceptions;
using JSON.GTA.MsOrderAPI.Ali;
using Xunit;

namespace JSON.GTA.MsOrderAPI.Tests
{
    /// <summary>
    /// Tests in the Gateway collection share one GatewayFixture and run one at a time, so the other
    /// tests here never see the PATH or lifetime changes below.
    /// </summary>
    [Collection("Gateway")]
    public class LoginJobTests
    {
        private readonly GatewayFixture gateway;

        public LoginJobTests(GatewayFixture gateway)
        {
            this.gateway = gateway;
        }

        [Fact]
        public void OpenAuthorizeUrlHandsTheSignedUrlToTheBrowser()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            var caught = Path.Combine(dir, "url.txt");
            var opener = Path.Combine(dir, "xdg-open");
            // The script writes a .tmp file and then renames it, so the wait below sees url.txt
            // only once it is complete.
            File.WriteAllText(opener, "#!/bin/sh\nprintf '%s' \"$1\" > " + caught + ".tmp && mv " + caught + ".tmp " + caught + "\n");
            File.SetUnixFileMode(opener, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            var path = Environment.GetEnvironmentVariable("PATH");
            // Putting the directory first makes this script the xdg-open that is found; the colon
            // separator and SetUnixFileMode assume a Unix-like system.
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            try
            {
                new AliShopLoginApi().OpenAuthorizeUrl();
                // Waits at most 100 times 50 ms, about five seconds; if the file never appears,
                // ReadAllText below throws.
                for (int i = 0; i < 100 && !File.Exists(caught); i++)
                {
                    Thread.Sleep(50);
                }
            }
            finally
            {
                // PATH belongs to the whole process, so it is put back even when the call throws.
                Environment.SetEnvironmentVariable("PATH", path);
            }

            var parameters = "client_id=YOUR_CLIENT_ID&site=aliexpress&redirect_uri=YOUR_CALLBACK_URI&state=json";
            // Only the end of the URL is compared, so the host does not matter; the signature is
            // the one-argument GetSignatur over exactly these parameters.
            Assert.EndsWith("/auth/authorize.htm?" + parameters + "&_aop_signature=" + ApiHelper.GetSignatur(parameters), File.ReadAllText(caught));
        }

        [Fact]
        public void AuthorizeTradesTheCodeForTokensAndTheSellersIdentity()
        {
            var shop = gateway.SignIn();

            Assert.Equal("cn1001shop", shop.SIdentity);
            Assert.False(string.IsNullOrEmpty(shop.SAccessToken));
            Assert.False(string.IsNullOrEmpty(shop.SRefreshToken));
            Assert.NotEqual(shop.SAccessToken, gateway.SignIn().SAccessToken);
            Assert.ThrowsAny<WebException>(() => gateway.SignIn("no-such-code"));
        }

        [Fact]
        public void AnEmptyOrRejectedTokenIsRenewedWithTheRefreshToken()
        {
            var shop = gateway.SignIn();
            var api = new MsOrderApi();
            // Both an empty token and a rejected one must be renewed: the call still gives the
            // level, and the shop then holds a new 32-character lowercase hex token.
            foreach (var token in new[] { string.Empty, "rejected" })
            {
                shop.SAccessToken = token;
                Assert.Equal("A2", api.QueryAccountLevel(shop, "ru_ivan"));
                Assert.Matches("^[0-9a-f]{32}$", shop.SAccessToken);
            }
        }

        [Fact]
        public void WithoutAUsableRefreshTokenTheCallIsUnauthorized()
        {
            var api = new MsOrderApi();
            Assert.Throws<UnauthorizedException>(() => api.QueryAccountLevel(new MsShop(), "ru_ivan"));
            Assert.Throws<UnauthorizedException>(() => api.QueryAccountLevel(new MsShop { SAccessToken = "rejected" }, "ru_ivan"));
            Assert.Throws<UnauthorizedException>(() => api.QueryAccountLevel(new MsShop { SAccessToken = "rejected", SRefreshToken = "unknown" }, "ru_ivan"));
        }

        [Fact]
        public void WhenEveryRenewedTokenIsRejectedTooTheCallsEndUnauthorized()
        {
            var lifetime = gateway.Server.AccessTokenLifetime;
            // With a zero lifetime, every token issued, renewed ones included, is expected to be
            // unusable.
            gateway.Server.AccessTokenLifetime = TimeSpan.Zero;
            try
            {
                var shop = gateway.SignIn();
                Assert.Throws<UnauthorizedException>(() => new MsOrderApi().QueryAccountLevel(shop, "ru_ivan"));
                Assert.Throws<UnauthorizedException>(() => AliMessageApi.Current.AddMessage(shop, new MsMessageCondition { BuyerId = "ru_ivan", Content = "hello" }));
                Assert.Throws<UnauthorizedException>(() => AliMessageApi.Current.UploadTempImage(shop, GatewayFixture.FileUrl(Encoding.ASCII.GetBytes("GIF89a")), "tiny"));
            }
            finally
            {
                gateway.Server.AccessTokenLifetime = lifetime;
            }
        }
    }
}
