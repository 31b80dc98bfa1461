namespace JSON.GTA.Entity.Warehouse
{
    /// <summary>
    /// A logistics service offered for an order, with its trial price.
    /// </summary>
    public class OnlineLogisticsService
    {
        /// <summary>
        /// Every value is set only here. TrialResult is kept as the given text, not a number, so a
        /// price must be parsed before it is compared or summed.
        /// </summary>
        public OnlineLogisticsService(string logisticsServiceId, string logisticsServiceName, string trialResult, string logisticsTimeliness, string deliveryAddress, string warehouseName, bool isExpressLogisticsService)
        {
            LogisticsServiceId = logisticsServiceId;
            LogisticsServiceName = logisticsServiceName;
            TrialResult = trialResult;
            LogisticsTimeliness = logisticsTimeliness;
            DeliveryAddress = deliveryAddress;
            WarehouseName = warehouseName;
            IsExpressLogisticsService = isExpressLogisticsService;
        }

        public string LogisticsServiceId { get; private set; }
        public string LogisticsServiceName { get; private set; }
        public string TrialResult { get; private set; }
        public string LogisticsTimeliness { get; private set; }
        public string DeliveryAddress { get; private set; }
        public string WarehouseName { get; private set; }
        public bool IsExpressLogisticsService { get; private set; }
    }
}
