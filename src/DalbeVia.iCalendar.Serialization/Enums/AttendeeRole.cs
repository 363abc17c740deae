namespace DalbeVia.iCalendar.Enums
{
    /// <summary>
    /// ROLE of an attendee; REQ-PARTICIPANT, the RFC 5545 default, comes first.
    /// </summary>
    public enum AttendeeRole
    {
        [EnumValue("REQ-PARTICIPANT")]
        ReqParticipant,
        Chair,
        [EnumValue("OPT-PARTICIPANT")]
        OptParticipant,
        [EnumValue("NON-PARTICIPANT")]
        NonParticipant
    }
}
