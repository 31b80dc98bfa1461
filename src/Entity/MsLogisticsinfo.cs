using System;

namespace JSON.GTA.Entity
{
    /// <summary>
    /// A logistics line of an order.
    /// </summary>
    public class MsLogisticsinfo
    {
        public string LogisticsTypeCode { get; set; }
        public string LogisticsServiceName { get; set; }
        public string LogisticsNo { get; set; }
        public string ReceiveStatus { get; set; }
        /// <summary>
        /// Both times are nullable; check HasValue before using them.
        /// </summary>
        public DateTime? SendTime { get; set; }
        public DateTime? ReceivedTime { get; set; }
    }
}
