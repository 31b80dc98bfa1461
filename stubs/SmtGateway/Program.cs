// A stand-in for the marketplace's open-API gateway and its sign-in, which can't be reached from
// here: it serves http://127.0.0.1:{port}/ from data.json and keeps every change in memory.
using System;
using System.IO;
using System.Threading;

namespace SmtGateway
{
    /// <summary>
    /// Starts the gateway stand-in: dotnet run --project stubs/SmtGateway -- 8090
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8090;
            var server = new GatewayServer(Path.Combine(AppContext.BaseDirectory, "data.json"));
            server.Start(port);
            Console.WriteLine("Set SmtApiHelper.GatewayUrl to " + server.GatewayUrl);
            foreach (var seller in server.Sellers)
            {
                Console.WriteLine("Seller {0}: authorization code {1}", seller.Value<string>("loginId"), seller.Value<string>("authorizationCode"));
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
