using System.Collections.ObjectModel;

namespace JSON.GTA.Entity.Warehouse
{
    /// <summary>
    /// A warehouse (online logistics) order to create for a trade order.
    /// </summary>
    public class WarehouseOrder
    {
        public Address Receiver { get; set; }
        public long TradeOrderId { get; set; }
        public long DomesticLogisticsCompanyId { get; set; }
        public string WarehouseCarrierService { get; set; }
        public string DomesticLogisticsCompany { get; set; }
        public string DomesticTrackingNo { get; set; }
        /// <summary>
        /// Raises CollectionChanged on add and remove; it is null until assigned.
        /// </summary>
        public ObservableCollection<DeclareProduct> DeclareProducts { get; set; }
        public bool NoChinaPost { get; set; }
        public bool IsPickup { get; set; }
        public UndeliverableDecision IsRefund { get; set; }
    }
}
