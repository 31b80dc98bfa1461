/*
 * Runs AliLogisticsApi against the shared gateway fixture: each test signs a shop in through
 * GatewayFixture, makes logistics calls and checks the fields that come back. Warehouse orders are
 * built by NewWarehouseOrder and created through Create, and the returned id is then read back
 * with GetFieldInfoForPrint or GetOnlineLogisticsInfo, so within a test the create call must come
 * first. The Gateway collection gives these tests one fixture instance shared with the other
 * classes in that collection, and xUnit runs the tests of one collection one at a time.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using JSON.GTA.API.Contract;
using JSON.GTA.Entity.Warehouse;
using JSON.GTA.Exceptions;
using Xunit;

namespace JSON.GTA.MsOrderAPI.Tests
{
    [Collection("Gateway")]
    public class LogisticsJobTests
    {
        private readonly GatewayFixture gateway;
        /// <summary>
        /// xUnit builds a new class instance for every test, so this api object is never shared
        /// between tests.
        /// </summary>
        private readonly AliLogisticsApi api = new AliLogisticsApi();

        public LogisticsJobTests(GatewayFixture gateway)
        {
            this.gateway = gateway;
        }

        /// <summary>
        /// Only the receiver's country and postcode and the product ids vary; the carrier service,
        /// domestic company id 500 and tracking number are fixed. Each product id becomes one
        /// declare line of one unit flagged IsCurrentOrder, so passing two ids gives two lines.
        /// </summary>
        private static WarehouseOrder NewWarehouseOrder(long tradeOrderId, string country, string postcode, params long[] productIds)
        {
            return new WarehouseOrder
            {
                TradeOrderId = tradeOrderId,
                WarehouseCarrierService = "CPAM",
                DomesticLogisticsCompanyId = 500,
                DomesticLogisticsCompany = "SF Express",
                DomesticTrackingNo = "SF1000200030",
                Receiver = new Address { Name = "Ivan Petrov", Country = country, Postcode = postcode, City = "Moscow", StreetAddress = "ul. Tverskaya 7" },
                DeclareProducts = new ObservableCollection<DeclareProduct>(productIds.Select(id => new DeclareProduct
                {
                    ProductId = id, IsCurrentOrder = true, ProductNum = 1, ProductDeclareAmount = 5, ProductWeight = 0.2,
                    CategoryCnDesc = "T恤", CategoryEnDesc = "T-shirt"
                }))
            };
        }

        private long Create(MsShop shop, WarehouseOrder order)
        {
            // Address id 101 is the sender address that GetLogisticsSellerAddresses reports as the
            // default, and 103 is passed in the third position with null in the second. Returns
            // the new warehouse order id.
            return api.CreateWarehouseOrder(new Address { AddressId = 101 }, null, new Address { AddressId = 103 }, order, shop);
        }

        [Fact]
        public void GetOnlineLogisticsServiceListGivesTheServicesOfTheOrdersCountryWithTheirTrialPrice()
        {
            var shop = gateway.SignIn();

            // Order 8001001 gets exactly one service, and its trial price comes back as a string
            // with a point as the decimal separator.
            var russia = Assert.Single(api.GetOnlineLogisticsServiceListByOrderId(8001001, shop, 0.5, null, null, null));
            Assert.Equal("CPAM", russia.LogisticsServiceId);
            Assert.Equal("36.25", russia.TrialResult);
            // With weight 2 and all three dimensions set to 10, order 8001002 gets two services in
            // a fixed order, and the second is flagged as express.
            var usa = api.GetOnlineLogisticsServiceListByOrderId(8001002, shop, 2, 10, 10, 10);
            Assert.Equal(new[] { "CPAM", "EMS_ZX_ZX_US" }, usa.Select(s => s.LogisticsServiceId));
            Assert.True(usa[1].IsExpressLogisticsService);
            Assert.Equal("220.00", usa[1].TrialResult);
        }

        [Fact]
        public void GetLogisticsSellerAddressesGivesTheKindsAskedFor()
        {
            var shop = gateway.SignIn();

            // With both flags false only sender addresses are asked for, and the pickup and refund
            // lists come back null rather than empty.
            var senderOnly = api.GetLogisticsSellerAddresses(shop, false, false);
            Assert.Equal(101, Assert.Single(senderOnly.SenderAddreaa).AddressId);
            Assert.True(senderOnly.SenderAddreaa[0].IsDefault);
            Assert.Null(senderOnly.PickUpAddress);
            Assert.Null(senderOnly.RefundAddress);
            var all = api.GetLogisticsSellerAddresses(shop, true, true);
            Assert.Equal(102, Assert.Single(all.PickUpAddress).AddressId);
            Assert.Equal("3 Returns Street", Assert.Single(all.RefundAddress).StreetAddress);

            // A seller without the agreement has no addresses, so the call throws with error code
            // -18 and the gateway's message instead of returning empty lists.
            var none = Assert.Throws<AliApiException>(() => api.GetLogisticsSellerAddresses(gateway.SignIn(GatewayFixture.SellerWithoutAgreementCode), false, false));
            Assert.Equal("-18", none.ErrorCode);
            Assert.Equal("请到速卖通后台地址管理中添加地址信息！", none.ErrorMessage);
        }

        [Fact]
        public void CreateWarehouseOrderThenPrintItAndListItForItsTradeOrder()
        {
            var shop = gateway.SignIn();

            long id = Create(shop, NewWarehouseOrder(8001002, "US", "95112", 32003));
            // The print call finds the order by its warehouse id, while an unknown id such as 1
            // gives null rather than an exception.
            Assert.Equal(8001002, api.GetFieldInfoForPrint(shop, id).Value<long>("tradeOrderId"));
            Assert.Null(api.GetFieldInfoForPrint(shop, 1));
            // The trade order id is passed as a string. The list can hold more than the order just
            // created, so the test checks only that this order is in it and that every entry
            // belongs to the same trade order.
            var made = api.GetOnlineLogisticsInfo(shop, "8001002");
            Assert.Contains(id, made.Select(w => w.Value<long>("warehouseOrderId")));
            Assert.All(made, w => Assert.Equal(8001002, w.Value<long>("tradeOrderId")));
        }

        [Fact]
        public void CreateWarehouseOrderSendsProductsNotInTheOrderAgainWithIdZero()
        {
            var shop = gateway.SignIn();
            var order = NewWarehouseOrder(8001001, "RU", "125009", 32001, 99999);

            // Product 99999 is not in trade order 8001001. After the call, IsCurrentOrder is false
            // on every line of the caller's own order object, and the gateway has stored 0 as the
            // product id of both lines.
            long id = Create(shop, order);
            Assert.All(order.DeclareProducts, p => Assert.False(p.IsCurrentOrder));
            Assert.Equal(new[] { 0L, 0L }, api.GetFieldInfoForPrint(shop, id)["declareProducts"].Select(p => p.Value<long>("productId")));
        }

        [Fact]
        public void DecimalsAreSentWithAPointUnderACommaDecimalCulture()
        {
            var shop = gateway.SignIn();
            var order = NewWarehouseOrder(8001002, "US", "95112", 32003);
            // 12.5 is chosen so that formatting with a comma culture would produce "12,5" and fail
            // the check below.
            order.DeclareProducts[0].ProductDeclareAmount = 12.5;

            // Under ru-RU the decimal separator is a comma, yet both the trial price read back and
            // the amounts sent must keep a point.
            GatewayFixture.InCulture("ru-RU", () =>
            {
                Assert.Equal("36.25", api.GetOnlineLogisticsServiceListByOrderId(8001001, shop, 0.5, null, null, null).Single().TrialResult);
                var product = api.GetFieldInfoForPrint(shop, Create(shop, order))["declareProducts"].Single();
                Assert.Equal(12.5, product.Value<double>("productDeclareAmount"));
                Assert.Equal(0.2, product.Value<double>("productWeight"));
            });
        }

        [Fact]
        public void CreateWarehouseOrderRefusals()
        {
            var noCall = new MsShop();
            // A shop that was never signed in still gets a plain Exception, not AliApiException,
            // for the five-digit Russian postcode.
            var ex = Assert.Throws<Exception>(() => Create(noCall, NewWarehouseOrder(8001001, "RU", "12500", 32001)));
            Assert.Equal("俄罗斯邮编必须是6位数字！", ex.Message);

            var unsigned = gateway.SignIn(GatewayFixture.SellerWithoutAgreementCode);
            // A signed-in seller without the shipping fee agreement gets the typed exception
            // instead.
            Assert.Throws<NotSignedShippingFeeAgreementException>(() => Create(unsigned, NewWarehouseOrder(8002001, "FR", "75001", 42001)));
        }

        [Fact]
        public void QureyWlbDomesticLogisticsCompanyListsTheCompanies()
        {
            var companies = api.QureyWlbDomesticLogisticsCompany(gateway.SignIn());

            // The companies come back in a fixed order, and the first one's id 500 matches the id
            // NewWarehouseOrder uses.
            Assert.Equal(new[] { "SF", "YTO" }, companies.Select(c => c.CompanyCode));
            Assert.Equal(500, companies[0].CompanyId);
            Assert.Equal("SF Express", companies[0].Name);
        }
    }
}
