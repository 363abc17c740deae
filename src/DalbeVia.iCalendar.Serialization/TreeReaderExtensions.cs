/*
 * Turns parsed nodes and properties into calendar model values: strings, integers, enums, dates,
 * UTC offsets, recurrence rules, attachments, attendees, contacts and URIs. Many converters read
 * the first entry of the property's value list and switch over parameter names, leaving fields for
 * unknown names unset. Time zones come from GetTimeZone, which resolves a TZID parameter against a
 * caller-owned list and adds any zone it finds on the system, so later calls reuse it. Several
 * converters return defaults such as an empty string, zero, null or DateTime.MinValue when nothing
 * matches.
 */
global using System.Collections.Generic;
global using System.Globalization;
global using System.Linq;
global using System.Linq.Expressions;
global using DalbeVia.iCalendar.Components;
global using DalbeVia.iCalendar.DataTypes;
global using DalbeVia.iCalendar.Serialization.Attributes;
global using DalbeVia.iCalendar.Serialization.Entities;
global using AttachDav = DalbeVia.iCalendar.DataTypes.Attach;
global using Event = DalbeVia.iCalendar.Event;
global using ContactDav = DalbeVia.iCalendar.DataTypes.Contact;
global using Recurrence = DalbeVia.iCalendar.DataTypes.Recurrency;
global using CalendarDav = DalbeVia.iCalendar.Calendar;
global using EventDav = DalbeVia.iCalendar.Event;
global using TimeZone = DalbeVia.iCalendar.Components.TimeZone;
using System.Text.RegularExpressions;
using System.Web;
using DalbeVia.iCalendar.Attributes;
using DalbeVia.iCalendar.Enums;
using TimeZoneConverter;

namespace DalbeVia.iCalendar.Serialization;

public static class TreeReaderExtensions
{
    /// <summary>
    /// Matches the name ignoring case and returns the first value, or an empty string when there is
    /// no such property or it has no value.
    /// </summary>
    public static string GetNodeProperty(this Node node, string name)
    {
        var prop = node.Properties?.FirstOrDefault(x => x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        return prop?.Value?[0] ?? string.Empty;
    }

    public static string AsString(this Property property)
    {
        return property.Value?[0] ?? string.Empty;
    }

    public static TimeZone GetTimeZone(this Property property, List<TimeZone> timeZones)
    {
        // Returns null without a TZID. A zone already in timeZones is matched by exact Tzid;
        // otherwise the id is tried as a system zone id, then mapped from an IANA name to a
        // Windows id, and a zone found either way is appended to timeZones.
        string? tzId = property.Parameters?.FirstOrDefault(x => x.Name.Equals("TZID", StringComparison.InvariantCultureIgnoreCase))?.Value?[0];
        if (string.IsNullOrEmpty(tzId)) return null;

        var timeZone = timeZones.FirstOrDefault(x => x.Tzid == tzId);
        if (timeZone == null)
        {
            // A failed system lookup throws; the exception is swallowed so that the IANA mapping
            // can be tried.
            try
            {
                timeZone = new TimeZone()
                {
                    Tzid = tzId,
                    TimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(tzId)
                };
            }
            catch (Exception)
            {
                // ignore
            }

            if (timeZone == null && 
                TZConvert.TryIanaToWindows(tzId, out var windowsId))
            {
                timeZone = new TimeZone()
                {
                    Tzid = tzId,
                    TimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(windowsId)
                };
            }

            if (timeZone != null)
            {
                timeZones.Add(timeZone);
            }
        }

        return timeZone;
    }

    /// <summary>
    /// Group 7 is an optional Z. The pattern is not anchored, so it can match inside longer text,
    /// and each time group takes exactly two digits, since {2}? is the lazy form of {2}.
    /// </summary>
    private static readonly Regex _regexDateTime = new Regex(@"(\d{4})(\d{2})(\d{2})T?(\d{2}?)(\d{2}?)(\d{2}?)(Z?)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
    private static Regex _regexDate = new Regex(@"(\d{4})(\d{2})(\d{2})(Z?)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    public static CalDateTime AsDateTime(this Property property, TimeZone timeZone = null)
    {
        // The parameter name and DATE are compared case-sensitively; without VALUE=DATE the text
        // is read as a date-time and HasTime is true.
        var valueType = property.Parameters?.FirstOrDefault(x => x.Name == "VALUE")?.Value[0];
        var onlyDate = valueType == "DATE";
        var dateTime = property.AsString().AsDateTime(onlyDate, timeZone);
        return new CalDateTime
        {
            Value = dateTime, 
            HasTime = !onlyDate
        };
    }

    public static AttachDav AsAttachment(this Property property)
    {
        var attach = new AttachDav();
        if (property.Parameters != null)
        {
            foreach (var parameter in property.Parameters)
            {
                switch (parameter.Name)
                {
                    case "FILEHASH":
                        attach.FileHash = parameter.Value[0];
                        break;
                    case "FILENAME":
                        // FILENAME is URL-decoded, e.g. %20 becomes a space.
                        attach.FileName = HttpUtility.UrlDecode(parameter.Value[0]);
                        break;
                    case "FMTTYPE":
                        attach.FmtType = parameter.Value[0];
                        break;
                    case "ENCODING":
                        attach.Encoding = parameter.Value[0];
                        break;
                    case "VALUE":
                        attach.Value = parameter.Value[0];
                        break;
                }
            }
        }

        // Content is read only when there is exactly one value: binary data when VALUE is BINARY
        // and ENCODING is BASE64, otherwise a Uri if TryCreate succeeds.
        if (property.Value?.Count == 1)
        {
            if (attach.Value == "BINARY" && attach.Encoding == "BASE64")
            {
                attach.Binary = Convert.FromBase64String(property.Value[0]);
            }
            else
            {
                if(Uri.TryCreate(null, property.Value[0], out Uri uri))
                {
                    attach.Uri = uri;
                }
            }
        }

        return attach;
    }

    public static Attendee AsAttendee(this Property property)
    {
        var attendee = new Attendee();
        if (property.Parameters != null)
        {
            foreach (var parameter in property.Parameters)
            {
                switch (parameter.Name)
                {
                    case "CN":
                        attendee.Name = parameter.Value[0];
                        break;
                    case "CUTYPE":
                        attendee.CuType = EnumSerializer<CalendarUseType>.GetValue(parameter.Value[0]);
                        break;
                    case "MEMBER":
                        // MEMBER and the two delegation parameters keep every listed value, not
                        // just the first.
                        attendee.Member = parameter.Value;
                        break;
                    case "ROLE":
                        attendee.Role = EnumSerializer<AttendeeRole>.GetValue(parameter.Value[0]);
                        break;
                    case "PARTSTAT":
                        attendee.PartStat = EnumSerializer<AttendeePartStat>.GetValue(parameter.Value[0]);
                        break;
                    case "RSVP":
                        // RSVP is true only for TRUE in any letter case; any other text gives
                        // false.
                        attendee.Rsvp = parameter.Value[0].Equals("TRUE", StringComparison.InvariantCultureIgnoreCase);
                        break;
                    case "DELEGATED-TO":
                        attendee.DelegatedTo = parameter.Value;
                        break;
                    case "DELEGATED-FROM":
                        attendee.DelegatedFrom = parameter.Value;
                        break;
                    case "SENT-BY":
                        attendee.SentBy = parameter.Value[0];
                        break;
                    case "DIR":
                        attendee.Dir = parameter.Value[0];
                        break;
                    case "LANGUAGE":
                        attendee.Lang = parameter.Value[0];
                        break;
                }
            }
        }

        // The email is the text after the first colon, e.g. 'mailto:x' gives 'x'; with no colon
        // IndexOf returns -1 and the whole value is kept.
        attendee.Email = property.Value[0].Substring(property.Value[0].IndexOf(':') + 1);
        return attendee;
    }


    public static int AsInteger(this Property property)
    {
        // Zero unless there is exactly one value.
        return property.Value?.Count == 1 ? int.Parse(property.Value[0]) : 0;
    }

    public static T AsEnum<T>(this Property property) where T : Enum
    {
        // A missing value reaches EnumSerializer as an empty string.
        string v = property.Value?[0] ?? string.Empty;
        return EnumSerializer<T>.GetValue(v);
    }

    /// <summary>
    /// Returns DateTime.MinValue when the text does not match the chosen pattern.
    /// </summary>
    public static DateTime AsDateTime(this string text, bool onlyDate, TimeZone timeZone = null)
    {
        if (onlyDate)
        {
            var matcher = _regexDate.Match(text);
            if (matcher.Success)
            {
                var groups = matcher.Groups;
                return new DateTime(int.Parse(groups[1].Value),
                    int.Parse(groups[2].Value),
                    int.Parse(groups[3].Value));
            }
        }
        else
        {
            var matcher = _regexDateTime.Match(text);
            if (matcher.Success)
            {
                var groups = matcher.Groups;
                // A Z suffix yields a UTC DateTime; otherwise the digits are read as wall-clock
                // time in the given zone.
                if (groups[7].Value == "Z")
                {
                    return new DateTime(int.Parse(groups[1].Value),
                        int.Parse(groups[2].Value),
                        int.Parse(groups[3].Value),
                        int.Parse(groups[4].Value),
                        int.Parse(groups[5].Value),
                        int.Parse(groups[6].Value),
                        DateTimeKind.Utc);
                }
                else
                {
                    var local = new DateTime(int.Parse(groups[1].Value),
                        int.Parse(groups[2].Value),
                        int.Parse(groups[3].Value),
                        int.Parse(groups[4].Value),
                        int.Parse(groups[5].Value),
                        int.Parse(groups[6].Value)
                    );
                    // The zone's offset is subtracted to give UTC time, e.g. 10:00 at +02:00
                    // becomes 08:00, and Kind stays Unspecified. TimeZoneInfo is used first, then
                    // the Standard OffsetFrom; with neither, the time is returned unchanged.
                    if (timeZone != null)
                    {
                        if (timeZone.TimeZoneInfo != null)
                        {
                            var utcOffset = timeZone.TimeZoneInfo.GetUtcOffset(local);
                            return local.Add(-utcOffset);
                        }
                    
                        if (timeZone.Standard?.OffsetFrom != null)
                        {
                            return local.Add(-timeZone.Standard.OffsetFrom.Value);
                        }
                    }
                    return local;
                }
            }
        }

        return DateTime.MinValue;
    }

    /// <summary>
    /// Sign, hours, minutes and optional seconds of an offset.
    /// </summary>
    private static readonly Regex _regexOffset = new Regex(@"(\+|\-)(\d{2})(\d{2})(\d{2})?", RegexOptions.Compiled);

    public static TimeSpan AsTimeSpan(this Property property)
    {
        var str = property.AsString();
        var match = _regexOffset.Match(str);
        if (match.Success)
        {
            var groups = match.Groups;
            // Seconds default to zero, e.g. -0530 gives 5 hours 30 minutes, which the sign then
            // turns into -05:30:00.
            var t = match.Groups[4].Length > 0 ? 
                new TimeSpan(
                    int.Parse(groups[2].Value),
                    int.Parse(groups[3].Value),
                    int.Parse(groups[4].Value)) 
                : new TimeSpan(
                    int.Parse(groups[2].Value),
                    int.Parse(groups[3].Value), 
                    0);
            
            return groups[1].Value == "-" ? -t : t;
        }

        // Text without a signed offset gives zero.
        return TimeSpan.Zero;
    }

    public static int AsInteger(this PropertyField field)
    {
        // Parses only the first value; AsIntegerArray parses every value.
        return int.Parse(field.Value[0]);
    }

    public static int[] AsIntegerArray(this PropertyField field)
    {
        return field.Value.Select(x => int.Parse(x)).ToArray();
    }

    public static string AsString(this PropertyField field)
    {
        return field.Value[0];
    }

    public static Recurrence AsRrule(this Property property)
    {
        var rec = new Recurrence();
        if (property.Fields != null)
        {
            foreach (var field in property.Fields)
            {
                // Field names are matched case-sensitively, and unknown fields are skipped.
                switch (field.Name)
                {
                    case "FREQ":
                        rec.Frequency = EnumSerializer<Frequencies>.GetValue(field.Value[0]);
                        break;
                    case "UNTIL":
                        // UNTIL is read without a zone, so a value without Z stays as written; a
                        // plain date (YYYYMMDD) is read as a date.
                        rec.Until = field.Value[0].AsDateTime(field.Value[0].Length == 8);
                        break;
                    case "COUNT":
                        rec.Count = field.AsInteger();
                        break;
                    case "INTERVAL":
                        rec.Interval = field.AsInteger();
                        break;
                    case "BYDAY":
                        // BYDAY entries are kept as the raw strings.
                        rec.ByDay = field.Value.ToArray();
                        break;
                    case "BYMONTHDAY":
                        rec.ByMonthDay = field.AsIntegerArray();
                        break;
                    case "BYYEARDAY":
                        rec.ByYearDay = field.AsIntegerArray();
                        break;
                    case "BYWEEKNO":
                        rec.ByWeekNo = field.AsIntegerArray();
                        break;
                    case "BYMONTH":
                        rec.ByMonth = field.AsIntegerArray();
                        break;
                    case "BYSETPOS":
                        rec.BySetPos = field.AsIntegerArray();
                        break;
                    case "WKST":
                        rec.WeekStart = field.AsString();
                        break;
                }
            }
        }
        
        return rec;
    }

    public static RecurrenceDateTime AsRecurrenceDateTime(this Property property)
    {
        // Defaults to DateTime; VALUE=DATE or VALUE=PERIOD changes it, and any other VALUE leaves
        // the default.
        var result = new RecurrenceDateTime
        {
            Value = RecurrentDateTimeType.DateTime
        };
        var valueType = property.Parameters?.FirstOrDefault(x => x.Name == "VALUE")?.Value[0];
        switch (valueType)
        {
            case "DATE":
                result.Value = RecurrentDateTimeType.Date;
                break;
            case "PERIOD":
                result.Value = RecurrentDateTimeType.Period;
                break;
        }
        // A missing TZID gives an empty string, not null.
        result.TZid = property.Parameters?.FirstOrDefault(x => x.Name == "TZID")?.Value[0] ?? string.Empty;
        
        result.Items  = property.Value;
        return result;
    }

    public static Uri AsUri(this Property property)
    {
        var str = property.AsString();
        // Null when the text cannot be turned into a Uri.
        if (Uri.TryCreate(null, str, out var uri))
        {
            return uri;
        }

        return null;
    }

    public static ContactDav AsContact(this Property property)
    {
        var contact = new ContactDav();
        if (property.Parameters != null)
        {
            foreach (var parameter in property.Parameters)
            {
                switch (parameter.Name)
                {
                    case "CN":
                        contact.Name = parameter.Value[0];
                        break;
                    case "DIR":
                        contact.Directory = parameter.Value[0];
                        break;
                    case "SENT-BY":
                        contact.SentBy = parameter.Value[0];
                        break;
                }
            }
        }

        // AsString yields an empty string when there is no value; the email is then the text after
        // the first colon, or the whole string without one.
        string str = property.AsString();
        contact.Email = str.Substring(str.IndexOf(':') + 1);
        return contact;
    }
}
