using System;

namespace JSON.GTA.Entity
{
    /// <summary>
    /// An order's detail: receipt address, buyer, amounts, logistics lines and child orders.
    /// </summary>
    public class MsOrderDetail
    {
        public string OrderId { get; set; }
        public string Zip { get; set; }
        public string Province { get; set; }
        public string Country { get; set; }
        public string City { get; set; }
        public string DetailAddress { get; set; }
        public string Address2 { get; set; }
        public string Tel { get; set; }
        public string MobileNo { get; set; }
        public string ContactPerson { get; set; }
        public string BuyerName { get; set; }
        public string BuyerLoginId { get; set; }
        public string BuyerEmail { get; set; }
        public string BuyerCountry { get; set; }
        public string BuyerLever { get; set; }
        public string LogisticsStatus { get; set; }
        public string FrozenStatus { get; set; }
        public string IssueStatus { get; set; }
        public string OperatorLoginId { get; set; }
        public string LoanStatus { get; set; }
        public string RefundStatus { get; set; }
        public string FundStatus { get; set; }
        /// <summary>
        /// Amounts are double, so sums of them can carry binary rounding; format them, as Program
        /// does with 0.00, before showing.
        /// </summary>
        public double LogisticsAmount { get; set; }
        public double OrderAmount { get; set; }
        public double InitOrderAmount { get; set; }
        public double LoanAmount { get; set; }
        /// <summary>
        /// TradeEndTime and PayTime may be null, unlike CreteTime, which holds DateTime's default
        /// when never set.
        /// </summary>
        public DateTime? TradeEndTime { get; set; }
        public DateTime? PayTime { get; set; }
        public DateTime CreteTime { get; set; }
        /// <summary>
        /// Both arrays stay null until assigned; nothing here creates them.
        /// </summary>
        public MsLogisticsinfo[] LogisticsInfos { get; set; }
        public MsOrderProductInfo[] OrderProducts { get; set; }
        public MsOrderStatus OrderStatus { get; set; }
    }
}
