/*
 * Runs AliMessageApi.Current against the gateway fixture. Messages are added with AddMessage and
 * read back newest first, either by channel through QueryMsgDetailList or by buyer through
 * QueryMsgDetailListByBuyerId, paged by CurrentPage and PageSize. The upload tests build images in
 * memory with SkiaSharp and serve them through GatewayFixture.FileUrl. They then send them with
 * UploadTempImage and download the result with ImageUtility to check its format and pixels.
 */
using System;
using System.IO;
using System.Linq;
using JSON.GTA.API.Contract;
using JSON.GTA.Entity;
using JSON.GTA.Exceptions;
using JSON.GTA.Utilities;
using SkiaSharp;
using Xunit;

namespace JSON.GTA.MsOrderAPI.Tests
{
    [Collection("Gateway")]
    public class MessageJobTests
    {
        private readonly GatewayFixture gateway;
        /// <summary>
        /// Uses the shared Current instance rather than a new object per test.
        /// </summary>
        private readonly AliMessageApi api = AliMessageApi.Current;

        public MessageJobTests(GatewayFixture gateway)
        {
            this.gateway = gateway;
        }

        /// <summary>
        /// Page 1 with a page size of 2, so three messages span two pages; the source defaults to
        /// an order message.
        /// </summary>
        private static MsMessageCondition Message(string buyerId, string channelId, string content, MessageSources sources = MessageSources.OrderMsg)
        {
            return new MsMessageCondition { BuyerId = buyerId, ChannelId = channelId, Content = content, MsgSources = sources, CurrentPage = 1, PageSize = 2 };
        }

        [Fact]
        public void AddMessageToAnOrderThenReadTheChannelPageByPage()
        {
            var shop = gateway.SignIn();
            // Added in this order, so reading newest first gives third, then second.
            foreach (var content in new[] { "first", "second", "third" })
            {
                Assert.True(api.AddMessage(shop, Message("ru_ivan", "8001003", content)));
            }

            // Buyer and content are null, so the query is by channel alone.
            var query = Message(null, "8001003", null);
            var newest = api.QueryMsgDetailList(shop, query);
            Assert.Equal(new[] { "third", "second" }, newest.Select(m => m.Content));
            // An order message gets Type Order, the order number as TypeId, and a summary taken
            // from that order.
            Assert.Equal(MessageType.Order, newest[0].Type);
            Assert.Equal(8001003, newest[0].TypeId);
            Assert.Equal("cn1001shop", newest[0].SenderName);
            Assert.Equal("Cotton T-shirt", newest[0].Summary.ProductName);
            Assert.Equal("Ivan Petrov", newest[0].Summary.ReceiverName);
            // Time is checked against UtcNow, so it is read as UTC; the range allows one minute
            // for the test to run.
            Assert.InRange(newest[0].Time, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
            Assert.Null(newest[0].FilePaths);
            query.CurrentPage = 2;
            // Page 2 of size 2 holds only the remaining, oldest message.
            Assert.Equal("first", Assert.Single(api.QueryMsgDetailList(shop, query)).Content);
        }

        [Fact]
        public void AddMessageToTheMessageCenterWithAnImageThenReadTheBuyersHistory()
        {
            var shop = gateway.SignIn();
            // A message-center message with no channel, carrying an image URL.
            var message = Message("us_anna", null, "Here is the photo", MessageSources.MessageCenter);
            message.ImageUrl = "http://img.example.com/32003.jpg";
            Assert.True(api.AddMessage(shop, message));
            Assert.True(api.AddMessage(shop, Message("us_anna", "8001002", "Shipped")));

            // The buyer history mixes both sources newest first. The message-center entry gets
            // Type Member, and its image comes back as the single file path's LPath.
            var history = api.QueryMsgDetailListByBuyerId(shop, new MsMessageCondition { BuyerId = "us_anna", SellerId = "cn1001shop", CurrentPage = 1, PageSize = 10 });
            Assert.Equal(new[] { "Shipped", "Here is the photo" }, history.Select(m => m.Content));
            Assert.Equal(MessageType.Member, history[1].Type);
            Assert.Equal("http://img.example.com/32003.jpg", Assert.Single(history[1].FilePaths).LPath);
            // A different seller sees no history for the same buyer: an empty list, not an
            // exception.
            Assert.Empty(api.QueryMsgDetailListByBuyerId(gateway.SignIn(GatewayFixture.SellerWithoutAgreementCode), new MsMessageCondition { BuyerId = "us_anna", CurrentPage = 1, PageSize = 10 }));
        }

        [Fact]
        public void AddMessageRefusals()
        {
            var shop = gateway.SignIn();

            // Each refusal comes back as AliApiException with the gateway's text in ErrorMessage.
            // The four cases are a null message, an unknown buyer, empty content, and order
            // 8002001, which belongs to another seller.
            Assert.Equal("留言内容不能为空", Assert.Throws<AliApiException>(() => api.AddMessage(shop, null)).ErrorMessage);
            Assert.Equal("买家账号不存在!", Assert.Throws<AliApiException>(() => api.AddMessage(shop, Message("nobody", "8001001", "hello"))).ErrorMessage);
            Assert.Equal("留言内容校验不成功", Assert.Throws<AliApiException>(() => api.AddMessage(shop, Message("ru_ivan", "8001001", ""))).ErrorMessage);
            Assert.Equal("该订单不存在!", Assert.Throws<AliApiException>(() => api.AddMessage(shop, Message("ru_ivan", "8002001", "hello"))).ErrorMessage);
        }

        [Fact]
        public void UploadTempImageSendsPngAsItIsAndOtherFormatsAsJpeg()
        {
            var shop = gateway.SignIn();
            byte[] png;
            using (var bitmap = new SKBitmap(2, 1))
            {
                bitmap.Erase(SKColors.Red);
                // A 2x1 solid red PNG.
                png = bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
            }
            // The URL ends in .jpg even for a PNG, yet the downloaded bytes equal the original, so
            // a PNG is stored unchanged whatever its extension.
            var pngUrl = api.UploadTempImage(shop, GatewayFixture.FileUrl(png), "photo");
            Assert.EndsWith("/images/photo.jpg", pngUrl);
            Assert.Equal(png, ImageUtility.DownloadImage(pngUrl));

            // A BMP is converted, so the download is a JPEG. Its width stays 2, and the red check
            // allows for lossy JPEG colours.
            var jpeg = ImageUtility.DownloadImage(api.UploadTempImage(shop, GatewayFixture.FileUrl(Bmp()), "scan"));
            Assert.Equal(FileType.Jpg, FileUtility.GetFileType(jpeg));
            using (var decoded = SKBitmap.Decode(jpeg))
            {
                Assert.Equal(2, decoded.Width);
                Assert.True(decoded.GetPixel(1, 0).Red > 200 && decoded.GetPixel(1, 0).Blue < 50);
            }
        }

        [Fact]
        public void UploadTempImageSendsATooLargeImageAgainAsJpegAndGivesUpWhenItStaysTooLarge()
        {
            var shop = gateway.SignIn();

            // A 700x700 noise PNG is too large as it is but fits once sent again as JPEG. A
            // 1000x1000 one stays too large, so the call gives up with the gateway's error code
            // and ApiName naming the upload call.
            var jpeg = ImageUtility.DownloadImage(api.UploadTempImage(shop, GatewayFixture.FileUrl(NoisePng(700)), "detailed"));
            Assert.Equal(FileType.Jpg, FileUtility.GetFileType(jpeg));
            var tooLarge = Assert.Throws<AliApiException>(() => api.UploadTempImage(shop, GatewayFixture.FileUrl(NoisePng(1000)), "huge"));
            Assert.Equal("08110006", tooLarge.ErrorCode);
            Assert.Equal("api.uploadTempImage", tooLarge.ApiName);
        }

        /// <summary>
        /// A square PNG of random pixels, which neither PNG nor JPEG can pack small.
        /// </summary>
        private static byte[] NoisePng(int size)
        {
            // Seeding with the size gives the same bytes for a given size on every run.
            var random = new Random(size);
            using (var bitmap = new SKBitmap(size, size))
            {
                // The OR sets the alpha byte of each ARGB value to full, so every pixel is opaque
                // and only its colour is random.
                bitmap.Pixels = Enumerable.Range(0, size * size).Select(i => new SKColor((uint)random.Next() | 0xFF000000)).ToArray();
                return bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
            }
        }

        /// <summary>
        /// A 2x1 24-bit BMP of two red pixels.
        /// </summary>
        private static byte[] Bmp()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(new[] { (byte)'B', (byte)'M' });
                foreach (int value in new[] { 62, 0, 54, 40, 2, 1 })
                {
                    writer.Write(value);
                }
                writer.Write((short)1);
                writer.Write((short)24);
                foreach (int value in new[] { 0, 8, 2835, 2835, 0, 0 })
                {
                    writer.Write(value);
                }
                writer.Write(new byte[] { 0, 0, 255, 0, 0, 255, 0, 0 });
                // Flushing the writer before ToArray ensures every written byte is in the stream.
                writer.Flush();
                return stream.ToArray();
            }
        }
    }
}
