namespace JSON.GTA.Entity
{
    /// <summary>
    /// The summary of a message: the product or order it is about and who sent and received it.
    /// </summary>
    public class MsgSummary
    {
        public MsgSummary(string productName, string productImageUrl, string productDetailUrl, string orderUrl, string senderName, string receiverName)
        {
            ProductName = productName;
            ProductImageUrl = productImageUrl;
            ProductDetailUrl = productDetailUrl;
            OrderUrl = orderUrl;
            SenderName = senderName;
            ReceiverName = receiverName;
        }

        public string ProductName { get; private set; }
        public string ProductImageUrl { get; private set; }
        public string ProductDetailUrl { get; private set; }
        public string OrderUrl { get; private set; }
        public string SenderName { get; private set; }
        public string ReceiverName { get; private set; }
    }
}
