namespace JSON.GTA.Entity.Warehouse
{
    /// <summary>
    /// The seller's sender, pickup and refund addresses.
    /// </summary>
    public class WarehouseAddressInfo
    {
        public Address[] SenderAddreaa { get; set; }
        public Address[] PickUpAddress { get; set; }
        public Address[] RefundAddress { get; set; }
    }
}
