namespace JSON.GTA.Entity
{
    /// <summary>
    /// What a message is about, as the gateway's messageType names it.
    /// </summary>
    public enum MessageType
    {
        Product,
        Order,
        Member,
        Store
    }
}
