using System.Collections.Specialized;
using DalbeVia.iCalendar.Enums;

namespace DalbeVia.iCalendar
{
    /// <summary>
    /// A VCALENDAR. Properties keeps every calendar property without a member of its own as name,
    /// value and parameters.
    /// </summary>
    public class Calendar
    {
        public string? Version { get; set; }
        public string? ProdID { get; set; }
        public string? Scale { get; set; }
        public Method? Method { get; set; }
        public List<Tuple<string, string, NameValueCollection>> Properties { get; set; } = [];
        public List<Components.TimeZone> TimeZones { get; set; } = [];
        public List<Event> Events { get; set; } = [];
    }
}
