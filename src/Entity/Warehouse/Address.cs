namespace JSON.GTA.Entity.Warehouse
{
    /// <summary>
    /// A seller's or a receiver's address for a warehouse order.
    /// </summary>
    public class Address
    {
        public string StreetAddress { get; set; }
        public string Phone { get; set; }
        public string Postcode { get; set; }
        public string TrademanageId { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Email { get; set; }
        public string County { get; set; }
        public string Name { get; set; }
        public string Province { get; set; }
        public string Fax { get; set; }
        public string Mobile { get; set; }
        /// <summary>
        /// AddressId is zero and both flags false until set; the string fields stay null until
        /// assigned.
        /// </summary>
        public long AddressId { get; set; }
        public bool IsDefault { get; set; }
        public bool IsNeedToUpdate { get; set; }
    }
}
