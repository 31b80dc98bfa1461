using System;
using JSON.GTA.API.Contract;

namespace JSON.GTA.Entity
{
    /// <summary>
    /// A message of a shop's message history.
    /// </summary>
    public class MsOrderMessage
    {
        /// <summary>
        /// All values are fixed here; private setters keep a message unchanged afterwards.
        /// filePaths is kept as the given array, not copied, so later changes to that array show
        /// here.
        /// </summary>
        public MsOrderMessage(MsShop shop, long id, DateTime time, string senderName, MessageType type, string content, long typeId, MsgFilePath[] filePaths, MsgSummary summary)
        {
            Shop = shop;
            Id = id;
            Time = time;
            SenderName = senderName;
            Type = type;
            Content = content;
            TypeId = typeId;
            FilePaths = filePaths;
            Summary = summary;
        }

        public MsShop Shop { get; private set; }
        public long Id { get; private set; }
        public DateTime Time { get; private set; }
        public string SenderName { get; private set; }
        public MessageType Type { get; private set; }
        public string Content { get; private set; }
        public long TypeId { get; private set; }
        public MsgFilePath[] FilePaths { get; private set; }
        public MsgSummary Summary { get; private set; }
    }
}
