namespace JSON.GTA.Entity
{
    /// <summary>
    /// Order status as the gateway names it; 全部 means no filter.
    /// </summary>
    public enum MsOrderStatus
    {
        全部,
        PLACE_ORDER_SUCCESS,
        IN_CANCEL,
        WAIT_SELLER_SEND_GOODS,
        SELLER_PART_SEND_GOODS,
        WAIT_BUYER_ACCEPT_GOODS,
        FUND_PROCESSING,
        IN_ISSUE,
        IN_FROZEN,
        WAIT_SELLER_EXAMINE_MONEY,
        RISK_CONTROL,
        FINISH
    }
}
