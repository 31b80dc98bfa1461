using System;
using JSON.GTA.Entity;
using JSON.GTA.MsOrderAPI;
using JSON.GTA.MsOrderAPI.Ali;

namespace Example
{
    /// <summary>
    /// Signs a shop in, lists its orders and prints the first order's detail:
    /// dotnet run --project example -- {gateway URL} {authorization code}
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Both the gateway URL and the authorization code are needed; with fewer arguments
            // only the usage line is printed.
            if (args.Length < 2)
            {
                Console.WriteLine("usage: dotnet run --project example -- <gateway URL> <authorization code>");
                return;
            }
            // Set before signing in, so the calls below use the gateway given on the command line.
            SmtApiHelper.GatewayUrl = args[0];
            var shop = new AliShopLoginApi().Authorize(args[1]);
            Console.WriteLine("Signed in as " + shop.SIdentity);

            var api = new MsOrderApi();
            uint totalPage;
            // Only page 1 is fetched; totalPage is printed but no later page is read.
            var orders = api.GetOrderList(shop, null, null, MsOrderStatus.全部, 1, out totalPage);
            Console.WriteLine("{0} orders on page 1 of {1}", orders.Length, totalPage);
            foreach (var order in orders)
            {
                Console.WriteLine("  {0}  {1:yyyy-MM-dd HH:mm}  {2,-24}  {3,8:0.00}  {4}", order.OrderId, order.CreateTime, order.OrderStatus, order.PayAmount, order.BuyerName);
            }
            // With no orders there is no first order to show the detail of.
            if (orders.Length == 0)
            {
                return;
            }

            // The list gives the id as a string but the detail call takes a long; an id that is
            // not a number makes long.Parse throw.
            var detail = api.GetOrderDetail(shop, long.Parse(orders[0].OrderId));
            Console.WriteLine("Order {0}: {1}, buyer {2} ({3}, level {4})", detail.OrderId, detail.OrderStatus, detail.BuyerName, detail.BuyerLoginId, detail.BuyerLever);
            Console.WriteLine("  Ship to {0}, {1}, {2} {3}, {4}; tel {5}", detail.ContactPerson, detail.DetailAddress, detail.City, detail.Zip, detail.Country, detail.Tel);
            Console.WriteLine("  Amount {0:0.00} (shipping {1:0.00})", detail.OrderAmount, detail.LogisticsAmount);
            foreach (var product in detail.OrderProducts)
            {
                // ProductAttributes may be null, so it becomes an empty string before its line
                // breaks are joined with "; ".
                Console.WriteLine("  {0} x{1} at {2:0.00}: {3}", product.ProductName, product.ProductCount, product.ProductPrice, (product.ProductAttributes ?? string.Empty).Replace(Environment.NewLine, "; "));
            }
        }
    }
}
