using System;

namespace Torrimex.Obdatra.Common
{
    /// <summary>
    /// The machine's time zone as biases in minutes, as Windows gives them: UTC = local time + bias
    /// </summary>
    public class TimeZoneInformation
    {
        private TimeZoneInformation(TimeZoneInfo zone)
        {
            StandardBias = -(int)zone.BaseUtcOffset.TotalMinutes;
            TimeZoneInfo.AdjustmentRule rule = Array.Find(zone.GetAdjustmentRules(), r => r.DateStart <= DateTime.Today && DateTime.Today <= r.DateEnd);
            DaylightBias = StandardBias - (rule == null ? 0 : (int)rule.DaylightDelta.TotalMinutes);
        }

        public static TimeZoneInformation CurrentTimeZone { get { return new TimeZoneInformation(TimeZoneInfo.Local); } }

        /// <summary>
        /// Bias while standard time is in force
        /// </summary>
        public int StandardBias { get; private set; }

        /// <summary>
        /// Bias while daylight saving time is in force
        /// </summary>
        public int DaylightBias { get; private set; }
    }
}
