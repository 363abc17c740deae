namespace DalbeVia.iCalendar.Enums
{
    /// <summary>
    /// PARTSTAT of an attendee; NEEDS-ACTION, the RFC 5545 default, comes first.
    /// </summary>
    public enum AttendeePartStat
    {
        [EnumValue("NEEDS-ACTION")]
        NeedsAction,
        Accepted,
        Declined,
        Tentative,
        Delegated,
        Completed,
        [EnumValue("IN-PROCESS")]
        InProcess
    }
}
