namespace JSON.GTA.Entity.Warehouse
{
    /// <summary>
    /// A product declared in a warehouse order.
    /// </summary>
    public class DeclareProduct
    {
        public string CategoryCnDesc { get; set; }
        public string CategoryEnDesc { get; set; }
        public string HsCode { get; set; }
        public bool IsContainsBattery { get; set; }
        public bool IsAneroidMarkup { get; set; }
        public bool IsOnlyBattery { get; set; }
        public bool IsCurrentOrder { get; set; }
        /// <summary>
        /// Amount and weight are double and the count an int; all are zero until assigned, and
        /// nothing here checks their range.
        /// </summary>
        public double ProductDeclareAmount { get; set; }
        public double ProductWeight { get; set; }
        public long ProductId { get; set; }
        public int ProductNum { get; set; }
    }
}
