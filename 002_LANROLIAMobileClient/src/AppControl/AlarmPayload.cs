using System;

namespace LANROLIA.MobileClient.AppControl
{
    /// <summary>
    /// The alarm as a push message delivers it. A push data message holds exactly these property
    /// names as keys (numbers in invariant culture, Type as its integer, bools as "True"/"False").
    /// </summary>
    [Serializable]
    public class AlarmPayload
    {
        public int Id { get; set; }

        public Generated.AlarmType Type { get; set; }

        public bool IsTestAlarm { get; set; }

        /// <summary>
        /// True when the alarm was sent to this user directly (first responder) rather than to a region.
        /// </summary>
        public bool IsDirectMessage { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// Metres: first aiders farther away than this do not handle the alarm.
        /// </summary>
        public double MaxSiteDistance { get; set; }

        public string SiteAddress { get; set; }
    }
}
