namespace JSON.GTA.Entity
{
    /// <summary>
    /// A message to send, or the condition of a message history query.
    /// </summary>
    public class MsMessageCondition
    {
        public string ChannelId { get; set; }
        public string BuyerId { get; set; }
        public string SellerId { get; set; }
        public string Content { get; set; }
        public string ImageUrl { get; set; }
        public MessageSources MsgSources { get; set; }
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
    }
}
