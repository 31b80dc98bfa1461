namespace JSON.GTA.Entity
{
    /// <summary>
    /// State of a tracking event: in transit or delivered.
    /// </summary>
    public enum LogisticsTrackingStatus
    {
        在途中,
        已签收
    }
}
