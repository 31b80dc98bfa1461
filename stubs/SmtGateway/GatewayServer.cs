// Part of the stand-in for the marketplace's open-API gateway and sign-in (see Program.cs).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SmtGateway
{
    /// <summary>
    /// The gateway stand-in on HttpListener, bound to 127.0.0.1: the token endpoint and the API
    /// calls, answered from the data file and from what earlier calls changed.
    /// </summary>
    public partial class GatewayServer : IDisposable
    {
        private const string ApiPrefix = "/openapi/param2/1/aliexpress.open/";
        private const string TokenPrefix = "/openapi/http/1/system.oauth2/getToken/";

        private readonly JObject data;
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, JObject> accessTokens = new Dictionary<string, JObject>();
        private readonly Dictionary<string, DateTime> accessTokenExpiries = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, JObject> refreshTokens = new Dictionary<string, JObject>();
        private readonly Dictionary<string, Func<JObject, NameValueCollection, byte[], JObject>> apis;

        public GatewayServer(string dataPath)
        {
            data = JObject.Parse(File.ReadAllText(dataPath));
            apis = new Dictionary<string, Func<JObject, NameValueCollection, byte[], JObject>>();
            AddOrderCalls();
            AddLogisticsCalls();
            AddMessageCalls();
        }

        public int Port { get; private set; }

        /// <summary>
        /// How long an access token is accepted after it is issued.
        /// </summary>
        public TimeSpan AccessTokenLifetime { get; set; } = TimeSpan.FromSeconds(36000);

        public string BaseUrl
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        /// <summary>
        /// The value to set as SmtApiHelper.GatewayUrl.
        /// </summary>
        public string GatewayUrl
        {
            get { return BaseUrl + "openapi/"; }
        }

        public IEnumerable<JObject> Sellers
        {
            get { return data["sellers"].Children<JObject>(); }
        }

        /// <summary>
        /// Serves on the port, or on a free one when it is 0.
        /// </summary>
        public void Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (GatewayError error)
                {
                    Reply(context, error.Status, new JObject { ["error_code"] = error.Code, ["error_message"] = error.Message });
                }
                catch (Exception ex)
                {
                    Reply(context, 500, new JObject { ["error_code"] = "500", ["error_message"] = ex.GetType().Name + " " + ex.Message.Replace('"', '\'') });
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath;
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            var parameters = HttpUtility.ParseQueryString(request.Url.Query);
            if ((request.ContentType ?? string.Empty).StartsWith("application/x-www-form-urlencoded"))
            {
                parameters.Add(HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body)));
            }
            if (path.StartsWith(ImagePrefix))
            {
                string contentType;
                var image = Image(path, out contentType);
                Reply(context, 200, contentType, image);
                return;
            }
            if (path.StartsWith(TokenPrefix) && request.HttpMethod == "POST")
            {
                Reply(context, 200, GetToken(parameters));
                return;
            }
            if (!path.StartsWith(ApiPrefix))
            {
                throw new GatewayError(404, "404", "no such path: " + path);
            }
            string apiName = path.Substring(ApiPrefix.Length).Split('/')[0];
            string token = parameters["access_token"] ?? string.Empty;
            JObject seller;
            if (!accessTokens.TryGetValue(token, out seller) || accessTokenExpiries[token] <= DateTime.UtcNow)
            {
                throw new GatewayError(401, "401", "access_token is unknown or expired");
            }
            Func<JObject, NameValueCollection, byte[], JObject> api;
            if (!apis.TryGetValue(apiName, out api))
            {
                throw new GatewayError(404, "404", "no such api: " + apiName);
            }
            Reply(context, 200, api(seller, parameters, body));
        }

        /// <summary>
        /// The token endpoint: an authorization code or a refresh token for a fresh access token.
        /// </summary>
        private JObject GetToken(NameValueCollection form)
        {
            JObject seller;
            if (form["grant_type"] == "authorization_code")
            {
                seller = Sellers.FirstOrDefault(s => s.Value<string>("authorizationCode") == form["code"]);
                if (seller == null)
                {
                    throw new GatewayError(400, "invalid_grant", "authorization code is unknown");
                }
                string refreshToken = NewToken();
                refreshTokens[refreshToken] = seller;
                return new JObject
                {
                    ["access_token"] = NewToken(seller),
                    ["refresh_token"] = refreshToken,
                    ["resource_owner"] = seller["loginId"],
                    ["expires_in"] = (long)AccessTokenLifetime.TotalSeconds
                };
            }
            if (form["grant_type"] == "refresh_token" && refreshTokens.TryGetValue(form["refresh_token"] ?? string.Empty, out seller))
            {
                return new JObject { ["access_token"] = NewToken(seller), ["resource_owner"] = seller["loginId"], ["expires_in"] = (long)AccessTokenLifetime.TotalSeconds };
            }
            throw new GatewayError(400, "invalid_grant", "refresh token is unknown");
        }

        private string NewToken(JObject seller = null)
        {
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            if (seller != null)
            {
                accessTokens[token] = seller;
                accessTokenExpiries[token] = DateTime.UtcNow + AccessTokenLifetime;
            }
            return token;
        }

        private static void Reply(HttpListenerContext context, int status, JObject answer)
        {
            Reply(context, status, "application/json;charset=UTF-8", Encoding.UTF8.GetBytes(answer.ToString(Formatting.None)));
        }

        private static void Reply(HttpListenerContext context, int status, string contentType, byte[] content)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = content.Length;
            context.Response.OutputStream.Write(content, 0, content.Length);
            context.Response.Close();
        }

        /// <summary>
        /// An error answer: HTTP status, error_code and error_message.
        /// </summary>
        private class GatewayError : Exception
        {
            public GatewayError(int status, string code, string message)
                : base(message)
            {
                Status = status;
                Code = code;
            }

            public GatewayError(string code, string message)
                : this(400, code, message)
            {
            }

            public int Status { get; private set; }
            public string Code { get; private set; }
        }
    }
}
