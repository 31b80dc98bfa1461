namespace JSON.GTA.Entity
{
    /// <summary>
    /// Where a message lives: the message center or an order's messages.
    /// </summary>
    public enum MessageSources
    {
        MessageCenter,
        OrderMsg
    }
}
