using System;

namespace JSON.GTA.Entity
{
    /// <summary>
    /// One row of the order list.
    /// </summary>
    public class MsOrderInfo
    {
        public string OrderId { get; set; }
        public string FrozenStatus { get; set; }
        public string IssueStatus { get; set; }
        public string LogisticsStatus { get; set; }
        public string BuyerName { get; set; }
        public string OrderDetailUrl { get; set; }
        public double EscrowFee { get; set; }
        public double LoanAmount { get; set; }
        public double PayAmount { get; set; }
        /// <summary>
        /// CreateTime holds DateTime's default when never set; the other times are nullable and may
        /// be absent.
        /// </summary>
        public DateTime CreateTime { get; set; }
        public DateTime? PayTime { get; set; }
        public DateTime? ExpiredDate { get; set; }
        public DateTime? SendGoodTime { get; set; }
        public MsOrderStatus OrderStatus { get; set; }
        /// <summary>
        /// Proudcts stays null until assigned.
        /// </summary>
        public MsOrderProductSimple[] Proudcts { get; set; }
    }
}
