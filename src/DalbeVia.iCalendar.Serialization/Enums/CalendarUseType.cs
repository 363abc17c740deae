namespace DalbeVia.iCalendar.Enums
{
    /// <summary>
    /// CUTYPE of an attendee; INDIVIDUAL, the RFC 5545 default, comes first.
    /// </summary>
    public enum CalendarUseType
    {
        Individual,
        Group,
        Resource,
        Room,
        Unknown
    }
}
