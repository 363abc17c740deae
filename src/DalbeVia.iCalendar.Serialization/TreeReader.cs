/*
 * Turns a parsed tree of iCalendar nodes into calendar objects. Read builds one CalendarDav per
 * top-level VCALENDAR node, maps its known properties and keeps the rest with their parameters. It
 * then reads every VTIMEZONE child before any VEVENT, so events can resolve their TZID references
 * against the calendar's own time-zone list. ReadTimeZone first tries a system zone with the same
 * id. Failing that, it builds a custom TimeZoneInfo from the STANDARD and DAYLIGHT rules, using
 * GetTransitionTime to turn each RRULE into a .NET transition. ReadEvent copies VEVENT properties
 * onto an EventDav.
 */
using DalbeVia.iCalendar.Components;
using DalbeVia.iCalendar.Serialization.Entities;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace DalbeVia.iCalendar.Serialization
{
    /// <summary>
    /// Stateless: every method builds fresh objects from the nodes it is given and shares nothing
    /// between calls.
    /// </summary>
    public static class TreeReader
    {
        /// <summary>
        /// Returns calendars in the same order as their VCALENDAR nodes. An empty input list gives
        /// an empty result, and top-level nodes with any other name add nothing.
        /// </summary>
        public static List<CalendarDav> Read(List<Node> nodes)
        {
            var calendars = new List<CalendarDav>();

            foreach (var item in nodes)
            {
                switch (item.Name)
                {
                    case "VCALENDAR":
                        var calendar = new CalendarDav();
                        // The calendar is added to the result before it is filled, so it appears
                        // even when it has no properties or children.
                        calendars.Add(calendar);

                        if (item.Properties != null)
                        {
                            foreach (var prop in item.Properties)
                            {
                                switch (prop.Name)
                                {
                                    case "VERSION":
                                        calendar.Version = prop.AsString();
                                        break;
                                    case "PRODID":
                                        calendar.ProdID = prop.AsString();
                                        break;
                                    case "METHOD":
                                        calendar.Method = prop.AsEnum<Enums.Method>();
                                        break;
                                    case "SCALE":
                                        calendar.Scale = prop.AsString();
                                        break;
                                    // Unrecognized calendar properties are kept as a tuple of
                                    // name, string value and parameters. A parameter with several
                                    // values is stored as one comma-joined string, so values "a"
                                    // and "b" become "a,b".
                                    default:
                                        var parameters = new NameValueCollection();
                                        if (prop.Parameters != null)
                                        {
                                            foreach (var parameter in prop.Parameters)
                                            {
                                                parameters.Add(parameter.Name, string.Join(',', parameter.Value));
                                            }
                                        }
                                        calendar.Properties.Add(new Tuple<string, string, NameValueCollection>(prop.Name, prop.AsString(), parameters));
                                        break;
                                }
                            }
                        }

                        if (item.Children != null)
                        {
                            // Time zones are read in a separate first pass, so a VEVENT listed
                            // before its VTIMEZONE still finds the zone in calendar.TimeZones.
                            var timeZones = item.Children.Where(x => x.Name == "VTIMEZONE");
                            foreach (var t in timeZones)
                            {
                                calendar.TimeZones.Add(ReadTimeZone(t));
                            }

                            // VTIMEZONE has no case here, so zones are not read twice. VTODO,
                            // VFREEBUSY and VJOURNAL are matched but produce nothing.
                            foreach (var t in item.Children)
                            {
                                switch (t.Name)
                                {
                                    case "VEVENT":
                                        calendar.Events.Add(ReadEvent(t, calendar.TimeZones));
                                        break;
                                    case "VTODO":
                                        break;
                                    case "VFREEBUSY":
                                        break;
                                    case "VJOURNAL":
                                        break;
                                }
                            }
                        }


                        break;
                    // Any top-level node that is not a VCALENDAR is skipped without error.
                    default:
                        break;
                }
            }

            return calendars;
        }

        /// <summary>
        /// Each child component becomes one TimeZoneDetail whose Type is the child's name,
        /// typically STANDARD or DAYLIGHT. Properties other than the five handled below are
        /// ignored.
        /// </summary>
        public static Components.TimeZone ReadTimeZone(Node node)
        {
            var tz = new Components.TimeZone();
            tz.Tzid = node.GetNodeProperty("TZID");

            if (node.Children != null)
            {
                foreach (var item in node.Children)
                {
                    var detail = new Components.TimeZone.TimeZoneDetail();
                    detail.Type = item.Name;

                    if (item.Properties != null)
                    {
                        foreach (var prop in item.Properties)
                        {
                            switch (prop.Name)
                            {
                                case "TZNAME":
                                    detail.Name = prop.AsString();
                                    break;
                                case "DTSTART":
                                    // Unlike event dates, this DTSTART is read with no time-zone
                                    // argument, and only its time of day is used later by
                                    // GetTransitionTime.
                                    detail.Start = prop.AsDateTime().Value;
                                    break;
                                case "TZOFFSETFROM":
                                    detail.OffsetFrom = prop.AsTimeSpan();
                                    break;
                                case "TZOFFSETTO":
                                    detail.OffsetTo = prop.AsTimeSpan();
                                    break;
                                case "RRULE":
                                    detail.Recurrences = prop.AsRrule();
                                    break;
                                default:
                                    break;
                            }
                        }
                    }

                    tz.Add(detail);
                }
            }
            // FindSystemTimeZoneById throws when no system zone has this id, or when the id is
            // null. The empty catch turns any such failure into the fallback below.
            try
            {
                tz.TimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(tz.Tzid);
            }
            catch
            {
            }
            if (tz.TimeZoneInfo == null)
            {
                // First throws InvalidOperationException when no STANDARD child exists. Only the
                // first STANDARD and the first DAYLIGHT detail are used; any later ones are
                // ignored.
                var standard = tz.First(x => x.Type == "STANDARD");
                var daylight = tz.FirstOrDefault(x => x.Type == "DAYLIGHT");
                // A custom zone is built only when there is a DAYLIGHT part and both parts have an
                // RRULE. Otherwise TimeZoneInfo stays null and only Standard is set.
                if (daylight != null && standard.Recurrences != null && daylight.Recurrences != null)
                {
                    var tStandard = GetTransitionTime(standard);
                    var tDaylight = GetTransitionTime(daylight);

                    // The rule spans all dates. DateTime.MaxValue.Date is used because
                    // CreateAdjustmentRule rejects an end date that has a time-of-day part. The
                    // daylight delta is the difference between the two parts' TZOFFSETFROM values.
                    var adjustment = TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(DateTime.MinValue, DateTime.MaxValue.Date, daylight.OffsetFrom.Value - standard.OffsetFrom.Value, tStandard, tDaylight);
                    // The TZID serves as both id and display name, and the two state names get
                    // suffixes, e.g. "Europe/Paris" gives "Europe/Paris_STANDARD".
                    tz.TimeZoneInfo = TimeZoneInfo.CreateCustomTimeZone(tz.Tzid, standard.OffsetFrom.Value, tz.Tzid, tz.Tzid + "_STANDARD", tz.Tzid + "_DAYLIGHT", new[] { adjustment });
                }
                // Standard is assigned only on this fallback path. When a system zone was found,
                // it is left untouched.
                tz.Standard = standard;
            }
            return tz;
        }

        /// <summary>
        /// Needs a non-null Recurrences with at least one BYMONTH entry. Only the first BYMONTH
        /// value is used, together with either the first BYMONTHDAY or the first BYDAY value.
        /// </summary>
        private static TimeZoneInfo.TransitionTime GetTransitionTime(Components.TimeZone.TimeZoneDetail detail)
        {
            if (detail.Recurrences.ByMonthDay?.Length > 0)
            {
                // TransitionTime requires its time-of-day argument to sit on 0001-01-01, so
                // DTSTART's time is added to a default DateTime.
                var td = new DateTime();
                return TimeZoneInfo.TransitionTime.CreateFixedDateRule(td.Add(detail.Start.Value.TimeOfDay), detail.Recurrences.ByMonth[0], detail.Recurrences.ByMonthDay[0]);
            }
            else
            {
                // The first BYDAY entry is read as an optional sign, one digit and a two-letter
                // day. For "-1SU", the sign sets startChange to 1 and multiplier to -1, the digit
                // '1' gives -1, and Substring(2, 2) is "SU". For "2SU", the result is 2 and "SU".
                int startChange = 0;
                int multiplier = 1;
                if (detail.Recurrences.ByDay[0][0] == '-')
                {
                    startChange = 1;
                    multiplier = -1;
                }
                else if (detail.Recurrences.ByDay[0][0] == '+')
                {
                    startChange = 1;
                }
                // Only one digit is read; the post-increment moves startChange past it to the day
                // code.
                var occurrence = (detail.Recurrences.ByDay[0][startChange++] - '0') * multiplier;
                // Monday is kept when the two letters match none of the cases below.
                var day = DayOfWeek.Monday;
                switch (detail.Recurrences.ByDay[0].Substring(startChange, 2))
                {
                    case "MO":
                        day = DayOfWeek.Monday;
                        break;
                    case "TU":
                        day = DayOfWeek.Tuesday;
                        break;
                    case "WE":
                        day = DayOfWeek.Wednesday;
                        break;
                    case "TH":
                        day = DayOfWeek.Thursday;
                        break;
                    case "FR":
                        day = DayOfWeek.Friday;
                        break;
                    case "SA":
                        day = DayOfWeek.Saturday;
                        break;
                    case "SU":
                        day = DayOfWeek.Sunday;
                        break;
                    default:
                        break;
                }
                var td = new DateTime();
                // A positive occurrence is passed as the week number. A negative one is added to
                // 6, so -1 becomes week 5, which TransitionTime takes as the last.
                return TimeZoneInfo.TransitionTime.CreateFloatingDateRule(td.Add(detail.Start.Value.TimeOfDay), detail.Recurrences.ByMonth[0], occurrence > 0 ? occurrence : 6 + occurrence, day);
            }
        }

        /// <summary>
        /// Fields with one value take the last matching property. ATTACH, ATTENDEE, COMMENT,
        /// CONTACT and EXDATE accumulate instead, and their lists are created on first use, so they
        /// stay null when the property is absent. timeZones lets each date property resolve its
        /// TZID parameter.
        /// </summary>
        public static EventDav ReadEvent(Node node, List<Components.TimeZone> timeZones)
        {
            var result = new EventDav();
            if (node.Properties != null)
            {
                foreach (var prop in node.Properties)
                {
                    switch (prop.Name)
                    {
                        case "UID":
                            result.UID = prop.AsString();
                            break;
                        case "DTSTAMP":
                            result.DtStamp = prop.AsDateTime(prop.GetTimeZone(timeZones)).Value;
                            break;
                        case "DTSTART":
                            // StartDateWithoutTime records that the value was date-only, e.g. an
                            // all-day event; DTEND is handled the same way.
                            var dtstart = prop.AsDateTime(prop.GetTimeZone(timeZones));
                            result.Start = dtstart.Value;
                            result.StartDateWithoutTime = dtstart.HasTime == false;
                            break;
                        case "DTEND":
                            var dtEnd = prop.AsDateTime(prop.GetTimeZone(timeZones));
                            result.End = dtEnd.Value;
                            result.EndDateWithoutTime = dtEnd.HasTime == false;
                            break;
                        case "DURATION":
                            result.Duration = prop.AsString();
                            break;
                        case "CLASS":
                            result.Class = prop.AsEnum<Enums.Classes>();
                            break;
                        case "CREATED":
                            result.Created = prop.AsDateTime(prop.GetTimeZone(timeZones)).Value;
                            break;
                        case "DESCRIPTION":
                            result.Description = prop.AsString();
                            break;
                        case "GEO":
                            // "37.5;-122.1" splits on ';' into [37.5, -122.1]. Commas are turned
                            // into dots and parsing uses the invariant culture, so "37,5" also
                            // reads as 37.5. Non-numeric parts make double.Parse throw.
                            result.Geo = prop.AsString().Split(';').Select(x => double.Parse(x.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                            break;
                        case "LAST-MODIFIED":
                            result.LastModified = prop.AsDateTime(prop.GetTimeZone(timeZones)).Value;
                            break;
                        case "LOCATION":
                            result.Location = prop.AsString();
                            break;
                        case "ORGANIZER":
                            result.Organizer = prop.AsContact();
                            break;
                        case "PRIORITY":
                            result.Priority = prop.AsInteger();
                            break;
                        case "SEQUENCE":
                            result.Sequence = prop.AsInteger();
                            break;
                        case "STATUS":
                            result.Status = prop.AsEnum<Enums.Statuses>();
                            break;
                        case "SUMMARY":
                            result.Summary = prop.AsString();
                            break;
                        case "TRANSP":
                            result.Transparency = prop.AsString();
                            break;
                        case "URL":
                            result.Url = prop.AsUri();
                            break;
                        case "RECURRENCE-ID":
                            result.RecurrenceId = prop.AsDateTime(prop.GetTimeZone(timeZones)).Value;
                            break;
                        case "RRULE":
                            result.RRule = prop.AsRrule();
                            break;
                        case "ATTACH":
                            if (result.Attachments == null)
                                result.Attachments = new List<AttachDav>();
                            result.Attachments.Add(prop.AsAttachment());
                            break;
                        case "ATTENDEE":
                            if (result.Attendees == null)
                                result.Attendees = new List<Attendee>();
                            result.Attendees.Add(prop.AsAttendee());
                            break;
                        case "CATEGORIES":
                            // The whole value list is assigned, so a later CATEGORIES property
                            // replaces an earlier one rather than adding to it.
                            if (prop.Value?.Count > 0)
                            {
                                result.Categories = prop.Value;
                            }
                            break;
                        case "COMMENT":
                            if (result.Comments == null)
                                result.Comments = new List<string>();
                            result.Comments.Add(prop.AsString());
                            break;
                        case "CONTACT":
                            if (prop.Value?.Count > 0)
                            {
                                if (result.Contacts == null)
                                    result.Contacts = new List<string>();
                                result.Contacts.Add(prop.AsString());
                            }
                            break;
                        case "EXDATE":
                            if (prop.Value?.Count > 0)
                            {
                                var timeZone = prop.GetTimeZone(timeZones);
                                // isDate is true only when the VALUE parameter exists and its
                                // first value is "DATE"; with no VALUE parameter, it is false.
                                var isDate = prop.Parameters?.FirstOrDefault(x => x.Name == "VALUE")?.Value[0] == "DATE";
                                if (result.ExDate == null)
                                    result.ExDate = new List<DateTime>();
                                // Every value on the line is converted with the same flag and
                                // zone, and appended to one list shared by all EXDATE properties
                                // of the event.
                                foreach (var item in prop.Value)
                                {
                                    var dateTime = item.AsDateTime(isDate, timeZone);
                                    result.ExDate.Add(dateTime);
                                }
                            }
                            break;
                        case "REQUEST-STATUS":
                            result.RequestStatus = prop.AsString();
                            break;
                        case "RELATED-TO":
                            result.RelatedTo = prop.AsString();
                            break;
                        case "RESOURCES":
                            // Unlike CATEGORIES, this assigns the value list without checking that
                            // it has entries.
                            result.Resources = prop.Value;
                            break;
                        case "RDATE":
                            result.RDate = prop.AsRecurrenceDateTime();
                            break;
                        // Unlisted event properties are dropped, unlike calendar-level ones, which
                        // Read keeps in Properties.
                        default:
                            break;
                    }
                }
            }
            return result;
        }
    }
}
