using System;

namespace JSON.GTA.Entity
{
    /// <summary>
    /// One tracking event of a shipment.
    /// </summary>
    public class LogisticsTrackingResult
    {
        /// <summary>
        /// Values are set only here; the private setters keep an event unchanged after it is made.
        /// </summary>
        public LogisticsTrackingResult(DateTime eventDate, string eventDesc, LogisticsTrackingStatus trackingStatus)
        {
            EventDate = eventDate;
            EventDesc = eventDesc;
            TrackingStatus = trackingStatus;
        }

        public DateTime EventDate { get; private set; }
        public string EventDesc { get; private set; }
        public LogisticsTrackingStatus TrackingStatus { get; private set; }
    }
}
