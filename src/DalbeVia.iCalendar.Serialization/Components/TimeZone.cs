using DalbeVia.iCalendar.DataTypes;

namespace DalbeVia.iCalendar.Components
{
    /// <summary>
    /// A VTIMEZONE: one detail per STANDARD or DAYLIGHT block, and the TimeZoneInfo that dates in
    /// this zone are converted with.
    /// </summary>
    public class TimeZone : List<TimeZone.TimeZoneDetail>
    {
        public string? Tzid { get; set; }
        public TimeZoneInfo? TimeZoneInfo { get; set; }
        /// <summary>
        /// Set only when the system does not know the zone; its offset is then the fallback.
        /// </summary>
        public TimeZoneDetail? Standard { get; set; }

        public class TimeZoneDetail
        {
            public string? Type { get; set; }
            public string? Name { get; set; }
            public DateTime? Start { get; set; }
            public TimeSpan? OffsetFrom { get; set; }
            public TimeSpan? OffsetTo { get; set; }
            public Recurrency? Recurrences { get; set; }
        }
    }
}
