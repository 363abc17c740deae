using DalbeVia.iCalendar.Enums;

namespace DalbeVia.iCalendar.DataTypes
{
    /// <summary>
    /// An RDATE: its VALUE type, its TZID and the dates or periods as raw text.
    /// </summary>
    public class RecurrenceDateTime
    {
        public RecurrentDateTimeType Value { get; set; }
        public string TZid { get; set; } = string.Empty;
        public List<string>? Items { get; set; }
    }
}
