namespace DalbeVia.iCalendar.DataTypes
{
    /// <summary>
    /// A DATE or DATE-TIME value as read; HasTime is false for a plain DATE.
    /// </summary>
    public class CalDateTime
    {
        public DateTime Value { get; set; }
        public bool HasTime { get; set; }
    }
}
