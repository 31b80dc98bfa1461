/*
 * Runs MsOrderApi against the fixture's orders and compares the mapped entity fields with the
 * fixture data. It covers listing by status, creation date range and page, order detail, buyer
 * level, extending the buyer's accept time, and tracking. Amounts are also checked under a
 * comma-decimal culture. Gateway refusals surface as AliApiException carrying ApiName, ErrorCode
 * or ErrorMessage. The extend test reads the list before and after the extend call and compares
 * the two expiry values.
 */
using System;
using System.Linq;
using JSON.GTA.Entity;
using JSON.GTA.Exceptions;
using JSON.GTA.MsOrderAPI.Ali;
using Xunit;

namespace JSON.GTA.MsOrderAPI.Tests
{
    [Collection("Gateway")]
    public class OrderJobTests
    {
        private readonly GatewayFixture gateway;
        private readonly MsOrderApi api = new MsOrderApi();

        public OrderJobTests(GatewayFixture gateway)
        {
            this.gateway = gateway;
        }

        [Fact]
        public void GetOrderListFiltersByStatusAndCreationDatesPageByPage()
        {
            var shop = gateway.SignIn();
            uint totalPage;

            // 全部 selects every status. All three orders fit on page 1, so totalPage is 1 and page
            // 2 is empty.
            var all = api.GetOrderList(shop, null, null, MsOrderStatus.全部, 1, out totalPage);
            Assert.Equal(new[] { "8001001", "8001002", "8001003" }, all.Select(o => o.OrderId));
            Assert.Equal(1u, totalPage);
            Assert.Empty(api.GetOrderList(shop, null, null, MsOrderStatus.全部, 2, out totalPage));

            // Only 8001001 is waiting for the seller to ship, which gives one row to check field
            // by field.
            var waiting = Assert.Single(api.GetOrderList(shop, null, null, MsOrderStatus.WAIT_SELLER_SEND_GOODS, 1, out totalPage));
            Assert.Equal("8001001", waiting.OrderId);
            Assert.Equal(MsOrderStatus.WAIT_SELLER_SEND_GOODS, waiting.OrderStatus);
            Assert.Equal(27.48, waiting.PayAmount);
            Assert.Equal(1.37, waiting.EscrowFee);
            Assert.Equal("Ivan Petrov", waiting.BuyerName);
            Assert.Equal(new DateTime(2026, 12, 1, 8, 30, 0), waiting.CreateTime);
            Assert.Equal(new[] { "32001", "32002" }, waiting.Proudcts.Select(p => p.PorudctId));
            // ExpiredDate is set about three days after local now, so the range allows one minute
            // between the call and the check.
            Assert.InRange(waiting.ExpiredDate.Value, DateTime.Now.AddDays(3).AddMinutes(-1), DateTime.Now.AddDays(3));

            // A creation date range of one month returns only the two orders created inside it, in
            // list order.
            var november = api.GetOrderList(shop, new DateTime(2026, 11, 1), new DateTime(2026, 11, 30), MsOrderStatus.全部, 1, out totalPage);
            Assert.Equal(new[] { "8001002", "8001003" }, november.Select(o => o.OrderId));
            Assert.Equal(new DateTime(2026, 11, 29, 10, 0, 0), november[0].SendGoodTime);
            Assert.Equal(12, november[1].LoanAmount);
        }

        [Fact]
        public void GetOrderDetailReadsAddressBuyerAmountsChildOrdersAndLogistics()
        {
            var shop = gateway.SignIn();

            var detail = api.GetOrderDetail(shop, 8001001);
            Assert.Equal("7-495-1234567", detail.Tel);
            Assert.Equal("125009", detail.Zip);
            Assert.Equal("ul. Tverskaya 7, kv. 12", detail.DetailAddress);
            Assert.Equal("Ivan Petrov", detail.BuyerName);
            Assert.Equal("ivan.petrov@example.com", detail.BuyerEmail);
            Assert.Equal("A2", detail.BuyerLever);
            Assert.Equal(3.5, detail.LogisticsAmount);
            Assert.Equal(27.48, detail.OrderAmount);
            Assert.Equal(29.98, detail.InitOrderAmount);
            Assert.Equal("付款成功", detail.FundStatus);
            Assert.Equal(MsOrderStatus.WAIT_SELLER_SEND_GOODS, detail.OrderStatus);
            Assert.Equal(new[] { 8001001001L, 8001001002L }, detail.OrderProducts.Select(p => p.ChildOrderId));
            // Attributes become "name : value" lines joined with Environment.NewLine, so the
            // expected text follows the platform's line ending.
            Assert.Equal("Color : Red" + Environment.NewLine + "Size : Medium", detail.OrderProducts[0].ProductAttributes);
            Assert.Equal(9.99, detail.OrderProducts[0].ProductPrice);

            // The finished order has one logistics line with its receive status and time, plus the
            // trade end time, loan amount and refund status.
            var finished = api.GetOrderDetail(shop, 8001003);
            var line = Assert.Single(finished.LogisticsInfos);
            Assert.Equal("RR987654321CN", line.LogisticsNo);
            Assert.Equal("已经妥投", line.ReceiveStatus);
            Assert.Equal(new DateTime(2026, 11, 25, 16, 0, 0), line.ReceivedTime);
            Assert.Equal(new DateTime(2026, 12, 1, 12, 0, 0), finished.TradeEndTime);
            Assert.Equal(12, finished.LoanAmount);
            Assert.Equal("未付款", finished.RefundStatus);
        }

        [Fact]
        public void AmountsReadAlikeUnderACommaDecimalCulture()
        {
            var shop = gateway.SignIn();
            uint totalPage;

            // Amounts must read the same inside this block as outside it; parsing with the current
            // culture would misread "27.48" under ru-RU.
            GatewayFixture.InCulture("ru-RU", () =>
            {
                Assert.Equal(27.48, api.GetOrderList(shop, null, null, MsOrderStatus.WAIT_SELLER_SEND_GOODS, 1, out totalPage).Single().PayAmount);
                var detail = api.GetOrderDetail(shop, 8001001);
                Assert.Equal(new[] { 3.5, 27.48, 29.98, 9.99 }, new[] { detail.LogisticsAmount, detail.OrderAmount, detail.InitOrderAmount, detail.OrderProducts[0].ProductPrice });
                Assert.Equal(12, api.GetOrderDetail(shop, 8001003).LoanAmount);
            });
        }

        [Fact]
        public void GetOrderDetailOfAnUnknownOrNotOwnOrderThrowsNamingTheApi()
        {
            var shop = gateway.SignIn();

            // An unknown order throws with code 100 and ApiName naming findOrderById; another
            // seller's order throws with 601.
            var unknown = Assert.Throws<AliApiException>(() => api.GetOrderDetail(shop, 1));
            Assert.Equal("api.findOrderById", unknown.ApiName);
            Assert.Equal("100", unknown.ErrorCode);
            Assert.Equal("601", Assert.Throws<AliApiException>(() => api.GetOrderDetail(shop, 8002001)).ErrorCode);
        }

        [Fact]
        public void QueryAccountLevelGivesTheBuyersLevel()
        {
            var shop = gateway.SignIn();

            Assert.Equal("A1", api.QueryAccountLevel(shop, "us_anna"));
            // An unknown buyer throws, and the exception names the level API.
            Assert.Equal("api.queryAccountLevel", Assert.Throws<AliApiException>(() => api.QueryAccountLevel(shop, "nobody")).ApiName);
        }

        [Fact]
        public void ExtendsBuyerAcceptGoodsTimeMovesTheExpiryOn()
        {
            var shop = gateway.SignIn();
            uint totalPage;
            // Reads the expiry of the single order waiting for the buyer; totalPage is captured by
            // the lambda and overwritten on each call.
            Func<DateTime> expiry = () => api.GetOrderList(shop, null, null, MsOrderStatus.WAIT_BUYER_ACCEPT_GOODS, 1, out totalPage).Single().ExpiredDate.Value;

            var before = expiry();
            Assert.True(api.ExtendsBuyerAcceptGoodsTime(shop, 8001002, 5));
            // Extending by 5 days moves the expiry by at least 5 days and by no more than one
            // minute beyond that, which allows for time passing between the two reads.
            Assert.InRange(expiry() - before, TimeSpan.FromDays(5), TimeSpan.FromDays(5).Add(TimeSpan.FromMinutes(1)));
        }

        [Fact]
        public void ExtendsBuyerAcceptGoodsTimeMapsTheGatewaysRefusals()
        {
            var shop = gateway.SignIn();

            // Refusals for an order not waiting for the buyer, 31 days (beyond the allowed time),
            // an unknown order, and another seller's order; each message names the order id.
            var notWaiting = Assert.Throws<AliApiException>(() => api.ExtendsBuyerAcceptGoodsTime(shop, 8001001, 5));
            Assert.Equal("无法对订单(ID:8001001)进行延长买家收货时间，请检查订单是否属于等待买家收货状态", notWaiting.ErrorMessage);
            Assert.Equal("对订单(ID:8001002)延长时间超过了系统允许时间。", Assert.Throws<AliApiException>(() => api.ExtendsBuyerAcceptGoodsTime(shop, 8001002, 31)).ErrorMessage);
            Assert.Equal("订单(ID:1)不存在，无法延长买家收货时间", Assert.Throws<AliApiException>(() => api.ExtendsBuyerAcceptGoodsTime(shop, 1, 5)).ErrorMessage);
            Assert.Equal("查询该帐号无权限对订单(ID:8002001)进行数据修改。", Assert.Throws<AliApiException>(() => api.ExtendsBuyerAcceptGoodsTime(shop, 8002001, 5)).ErrorMessage);
        }

        [Fact]
        public void QueryTrackingResultGivesTheEventsInTransitOrDelivered()
        {
            var shop = gateway.SignIn();

            var events = api.QueryTrackingResult(shop, "CPAM", "RR987654321CN", "RU", "8001003");
            // The events come back oldest first: in transit, then signed for.
            Assert.Equal(new[] { LogisticsTrackingStatus.在途中, LogisticsTrackingStatus.已签收 }, events.Select(e => e.TrackingStatus));
            // The event time is the gateway's UTC+8 time converted to local time.
            Assert.Equal(new DateTimeOffset(2026, 11, 26, 1, 0, 0, TimeSpan.FromHours(8)).LocalDateTime, events[1].EventDate);
            Assert.Equal("Delivered to the addressee", events[1].EventDesc);
            // An unknown service or an unknown tracking number gives null rather than an empty
            // list or an exception.
            Assert.Null(api.QueryTrackingResult(shop, "Other", "RR987654321CN", "RU", "8001003"));
            Assert.Null(api.QueryTrackingResult(shop, "CPAM", "RR000000000CN", "RU", "8001003"));
        }
    }
}
