using DalbeVia.iCalendar.Enums;

namespace DalbeVia.iCalendar.DataTypes
{
    /// <summary>
    /// An RRULE, one member per rule part; a part the rule did not hold stays null.
    /// </summary>
    public class Recurrency
    {
        public Frequencies? Frequency { get; set; }
        public DateTime? Until { get; set; }
        public int? Count { get; set; }
        public int? Interval { get; set; }
        public string[]? ByDay { get; set; }
        public int[]? ByMonthDay { get; set; }
        public int[]? ByYearDay { get; set; }
        public int[]? ByWeekNo { get; set; }
        public int[]? ByMonth { get; set; }
        public int[]? BySetPos { get; set; }
        public string? WeekStart { get; set; }
    }
}
