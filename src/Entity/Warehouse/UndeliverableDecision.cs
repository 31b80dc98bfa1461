namespace JSON.GTA.Entity.Warehouse
{
    /// <summary>
    /// What happens to a parcel that cannot be delivered; sent as its number.
    /// </summary>
    public enum UndeliverableDecision : byte
    {
        退回 = 0,
        销毁 = 1
    }
}
