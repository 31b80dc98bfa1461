namespace JSON.GTA.Entity
{
    /// <summary>
    /// A child order (one product) of an order's detail.
    /// </summary>
    public class MsOrderProductInfo
    {
        /// <summary>
        /// These ids are numbers, while OrderId elsewhere is a string; Program converts with
        /// long.Parse.
        /// </summary>
        public long ChildOrderId { get; set; }
        public long ProductId { get; set; }
        public int LotNum { get; set; }
        public int ProductCount { get; set; }
        public double ProductPrice { get; set; }
        public string ProductUnit { get; set; }
        public string SkuCode { get; set; }
        /// <summary>
        /// May be null; Program replaces it with an empty string before showing it.
        /// </summary>
        public string ProductAttributes { get; set; }
        public string IssueStatus { get; set; }
        public string FrozenStatus { get; set; }
        public string FundStatus { get; set; }
        public string ProductName { get; set; }
        public string ProductStandard { get; set; }
        public MsOrderStatus OrderStatus { get; set; }
    }
}
