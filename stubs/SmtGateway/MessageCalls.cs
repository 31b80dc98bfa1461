// Part of the stand-in for the marketplace's open-API gateway and sign-in (see Program.cs).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace SmtGateway
{
    /// <summary>
    /// The message calls (send, a channel's history, a buyer's history) and the temporary images.
    /// </summary>
    public partial class GatewayServer
    {
        private const string ImagePrefix = "/images/";

        /// <summary>
        /// The most bytes a temporary image may have.
        /// </summary>
        private const int MaxImageBytes = 1 << 20;

        private readonly List<JObject> messages = new List<JObject>();
        private readonly Dictionary<string, byte[]> images = new Dictionary<string, byte[]>();

        private void AddMessageCalls()
        {
            apis["api.addMsg"] = (seller, p, body) => AddMsg(seller, p);
            apis["api.queryMsgDetailList"] = (seller, p, body) => MessagePage(p, SellerMessages(seller)
                .Where(m => m.Value<string>("channelId") == p["channelId"] && m.Value<string>("msgSources") == p["msgSources"]));
            apis["api.queryMsgDetailListByBuyerId"] = (seller, p, body) => MessagePage(p, SellerMessages(seller)
                .Where(m => m.Value<string>("buyerId") == p["buyerId"]));
            apis["api.uploadTempImage"] = (seller, p, body) => UploadTempImage(p, body);
        }

        /// <summary>
        /// Stores the message in its channel: channelId, else the buyer's channel with the seller.
        /// An order's channel is the order's id.
        /// </summary>
        private JObject AddMsg(JObject seller, NameValueCollection p)
        {
            var buyer = Buyer(p["buyerId"]);
            if (string.IsNullOrWhiteSpace(p["content"]))
            {
                throw new GatewayError("9012", "content is empty");
            }
            string channelId = string.IsNullOrEmpty(p["channelId"]) ? seller.Value<string>("loginId") + "-" + buyer.Value<string>("loginId") : p["channelId"];
            bool isOrderMsg = p["msgSources"] == "order_msg";
            var order = data["orders"].Children<JObject>().FirstOrDefault(o => o.Value<string>("id") == channelId && o.Value<string>("seller") == seller.Value<string>("loginId"));
            if (isOrderMsg && order == null)
            {
                throw new GatewayError("9032", "order " + channelId + " does not exist");
            }
            var summary = new JObject { ["senderName"] = seller["loginId"], ["receiverName"] = buyer.Value<string>("firstName") + " " + buyer.Value<string>("lastName") };
            if (isOrderMsg)
            {
                var product = order["childOrderList"].First;
                summary["productName"] = product["productName"];
                summary["productImageUrl"] = product["productImgUrl"];
                summary["productDetailUrl"] = product["productSnapUrl"];
            }
            var message = new JObject
            {
                ["id"] = messages.Count + 1,
                ["channelId"] = channelId,
                ["msgSources"] = p["msgSources"],
                ["seller"] = seller["loginId"],
                ["buyerId"] = buyer["loginId"],
                ["senderName"] = seller["loginId"],
                ["messageType"] = isOrderMsg ? "order" : "member",
                ["typeId"] = isOrderMsg ? order.Value<long>("id") : 0,
                ["content"] = p["content"],
                ["gmtCreate"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                ["summary"] = summary
            };
            if (!string.IsNullOrWhiteSpace(p["imgPath"]))
            {
                message["filePath"] = new JArray(new JObject { ["sPath"] = p["imgPath"], ["mPath"] = p["imgPath"], ["lPath"] = p["imgPath"] });
            }
            messages.Add(message);
            return new JObject { ["result"] = new JObject { ["isSuccess"] = true } };
        }

        private IEnumerable<JObject> SellerMessages(JObject seller)
        {
            return messages.Where(m => m.Value<string>("seller") == seller.Value<string>("loginId"));
        }

        /// <summary>
        /// One page of the messages, newest first.
        /// </summary>
        private static JObject MessagePage(NameValueCollection p, IEnumerable<JObject> found)
        {
            int page = Math.Max(1, int.Parse(p["currentPage"] ?? "1"));
            int pageSize = int.Parse(p["pageSize"] ?? "20");
            return new JObject { ["result"] = new JArray(found.Reverse().Skip((page - 1) * pageSize).Take(pageSize)) };
        }

        /// <summary>
        /// Stores a JPEG, PNG or GIF body of at most MaxImageBytes under srcFileName and answers its
        /// URL.
        /// </summary>
        private JObject UploadTempImage(NameValueCollection p, byte[] body)
        {
            if (body.Length == 0)
            {
                throw new GatewayError("08400003", "no image data");
            }
            if (ImageType(body) == null)
            {
                throw new GatewayError("08400001", "only jpg, png and gif images are accepted");
            }
            if (body.Length > MaxImageBytes)
            {
                throw new GatewayError("08110006", "the image is larger than " + MaxImageBytes + " bytes");
            }
            images[p["srcFileName"]] = body;
            return new JObject { ["success"] = true, ["url"] = BaseUrl + ImagePrefix.Substring(1) + Uri.EscapeDataString(p["srcFileName"]) };
        }

        /// <summary>
        /// The stored image's bytes and content type; an unknown name: 404.
        /// </summary>
        private byte[] Image(string path, out string contentType)
        {
            byte[] image;
            if (!images.TryGetValue(Uri.UnescapeDataString(path.Substring(ImagePrefix.Length)), out image))
            {
                throw new GatewayError(404, "404", "no such image");
            }
            contentType = "image/" + ImageType(image);
            return image;
        }

        /// <summary>
        /// "jpeg", "png" or "gif" by the leading bytes, else null.
        /// </summary>
        private static string ImageType(byte[] image)
        {
            if (image.Length > 3 && image[0] == 0xFF && image[1] == 0xD8 && image[2] == 0xFF)
            {
                return "jpeg";
            }
            if (image.Length > 4 && image[0] == 0x89 && image[1] == 'P' && image[2] == 'N' && image[3] == 'G')
            {
                return "png";
            }
            if (image.Length > 4 && image[0] == 'G' && image[1] == 'I' && image[2] == 'F' && image[3] == '8')
            {
                return "gif";
            }
            return null;
        }
    }
}
