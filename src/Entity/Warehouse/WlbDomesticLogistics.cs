namespace JSON.GTA.Entity.Warehouse
{
    /// <summary>
    /// A domestic logistics company that brings parcels to the warehouse.
    /// </summary>
    public class WlbDomesticLogistics
    {
        public WlbDomesticLogistics(long companyId, string name, string companyCode)
        {
            CompanyId = companyId;
            Name = name;
            CompanyCode = companyCode;
        }

        public long CompanyId { get; private set; }
        public string Name { get; private set; }
        public string CompanyCode { get; private set; }
    }
}
