/*
 * Plain data for one VEVENT that CalendarSerializer.WriteEvent writes member by member, leaving
 * out null members. The attachment, attendee, comment and contact lists each give one line per
 * item, while categories, resources and EXDATE each give one comma-joined line.
 */
using DalbeVia.iCalendar.DataTypes;
using DalbeVia.iCalendar.Enums;

namespace DalbeVia.iCalendar
{
    /// <summary>
    /// A VEVENT. Dates given with a TZID are shifted to UTC when read; a member the event did not
    /// hold stays null.
    /// </summary>
    public class Event
    {
        public string? UID { get; set; }
        public DateTime? DtStamp { get; set; }
        public DateTime? Start { get; set; }
        /// <summary>
        /// When true, Start is written as a bare yyyyMMdd date with VALUE=DATE, so any time of day
        /// it holds is not written.
        /// </summary>
        public bool StartDateWithoutTime { get; set; }
        public DateTime? End { get; set; }
        public bool EndDateWithoutTime { get; set; }
        public string? Duration { get; set; }
        public Classes? Class { get; set; }
        public DateTime? Created { get; set; }
        public string? Description { get; set; }
        public double[]? Geo { get; set; }
        public DateTime? LastModified { get; set; }
        public string? Location { get; set; }
        public Contact? Organizer { get; set; }
        public int? Priority { get; set; }
        public int? Sequence { get; set; }
        public Statuses? Status { get; set; }
        public string? Summary { get; set; }
        public string? Transparency { get; set; }
        public Uri? Url { get; set; }
        public DateTime? RecurrenceId { get; set; }
        public Recurrency? RRule { get; set; }
        public List<Attach>? Attachments { get; set; }
        public List<Attendee>? Attendees { get; set; }
        public List<string>? Categories { get; set; }
        public List<string>? Comments { get; set; }
        public List<string>? Contacts { get; set; }
        /// <summary>
        /// Every date here is written with its time, and only Utc values get a trailing Z.
        /// </summary>
        public List<DateTime>? ExDate { get; set; }
        public string? RequestStatus { get; set; }
        public string? RelatedTo { get; set; }
        public List<string>? Resources { get; set; }
        public RecurrenceDateTime? RDate { get; set; }
    }
}
