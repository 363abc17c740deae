using DalbeVia.iCalendar.Enums;

namespace DalbeVia.iCalendar.DataTypes
{
    /// <summary>
    /// An ATTENDEE: the address without its mailto: prefix and its parameters; a parameter the
    /// line did not hold stays null.
    /// </summary>
    public class Attendee
    {
        public string? Name { get; set; }
        public CalendarUseType? CuType { get; set; }
        public List<string>? Member { get; set; }
        public AttendeeRole? Role { get; set; }
        public AttendeePartStat? PartStat { get; set; }
        public bool? Rsvp { get; set; }
        public List<string>? DelegatedTo { get; set; }
        public List<string>? DelegatedFrom { get; set; }
        public string? SentBy { get; set; }
        public string? Dir { get; set; }
        public string? Lang { get; set; }
        public string? Email { get; set; }
    }
}
