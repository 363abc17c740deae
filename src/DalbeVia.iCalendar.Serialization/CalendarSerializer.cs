/*
 * Turns a calendar object into iCalendar text in a fixed order: the VCALENDAR header fields, its
 * extra properties, then every time zone and every event, each between BEGIN and END lines. Every
 * property line goes through Write, which drops a line whose value is null. Because of that, each
 * converter helper (Text, Date, Offset, EnumText, Rrule, Param) maps null to null, and optional
 * members need no checks of their own. The output order is set here and not by the text the
 * calendar was read from, so reading and writing again gives the same text.
 */
using System.Web;
using DalbeVia.iCalendar.Attributes;

namespace DalbeVia.iCalendar.Serialization;

/// <summary>
/// Writes a calendar as iCalendar text that Serilaizer.Deserialize reads back, under the names
/// TreeReader reads. Null members are not written, lines end in CRLF and are not folded, and the
/// writer is left open.
/// </summary>
public class CalendarSerializer
{
    public void Serialize(TextWriter writer, CalendarDav calendar)
    {
        writer.Write("BEGIN:VCALENDAR\r\n");
        // The test expects VERSION, PRODID and METHOD straight after BEGIN:VCALENDAR in this
        // order; SCALE follows METHOD.
        Write(writer, "VERSION", Text(calendar.Version));
        Write(writer, "PRODID", Text(calendar.ProdID));
        Write(writer, "METHOD", EnumText(calendar.Method));
        Write(writer, "SCALE", Text(calendar.Scale));
        foreach (var (name, value, parameters) in calendar.Properties)
        {
            // Each parameter key becomes KEY=value, using the value as the collection returns it
            // and quoted by Param if it holds a separator, while the property value itself is
            // escaped by Text.
            Write(writer, name, Text(value), parameters.AllKeys.Select(x => Param(x!, parameters[x])).ToArray());
        }

        foreach (var timeZone in calendar.TimeZones)
        {
            WriteTimeZone(writer, timeZone);
        }

        foreach (var item in calendar.Events)
        {
            WriteEvent(writer, item);
        }

        writer.Write("END:VCALENDAR\r\n");
    }

    private static void WriteTimeZone(TextWriter writer, TimeZone timeZone)
    {
        writer.Write("BEGIN:VTIMEZONE\r\n");
        Write(writer, "TZID", Text(timeZone.Tzid));
        foreach (var detail in timeZone)
        {
            writer.Write($"BEGIN:{detail.Type}\r\n");
            Write(writer, "TZNAME", Text(detail.Name));
            Write(writer, "DTSTART", Date(detail.Start));
            Write(writer, "TZOFFSETFROM", Offset(detail.OffsetFrom));
            Write(writer, "TZOFFSETTO", Offset(detail.OffsetTo));
            Write(writer, "RRULE", Rrule(detail.Recurrences));
            writer.Write($"END:{detail.Type}\r\n");
        }

        writer.Write("END:VTIMEZONE\r\n");
    }

    private static void WriteEvent(TextWriter writer, EventDav e)
    {
        writer.Write("BEGIN:VEVENT\r\n");
        Write(writer, "UID", Text(e.UID));
        Write(writer, "DTSTAMP", Date(e.DtStamp));
        // With StartDateWithoutTime set, the date is written as yyyyMMdd with VALUE=DATE, e.g.
        // DTSTART;VALUE=DATE:20240801; a null Start writes nothing even when the flag is set.
        Write(writer, "DTSTART", Date(e.Start, e.StartDateWithoutTime), e.StartDateWithoutTime ? "VALUE=DATE" : null);
        Write(writer, "DTEND", Date(e.End, e.EndDateWithoutTime), e.EndDateWithoutTime ? "VALUE=DATE" : null);
        Write(writer, "DURATION", Text(e.Duration));
        Write(writer, "CLASS", EnumText(e.Class));
        Write(writer, "CREATED", Date(e.Created));
        Write(writer, "DESCRIPTION", Text(e.Description));
        // The R format keeps enough digits for each double to read back unchanged, and invariant
        // culture keeps '.' as the decimal point, e.g. 37.5;-122.25.
        Write(writer, "GEO", e.Geo == null ? null : string.Join(';', e.Geo.Select(x => x.ToString("R", CultureInfo.InvariantCulture))));
        Write(writer, "LAST-MODIFIED", Date(e.LastModified));
        Write(writer, "LOCATION", Text(e.Location));
        if (e.Organizer != null)
        {
            // Email gets a mailto: prefix, and any of CN, DIR or SENT-BY that is null is left off
            // the line.
            Write(writer, "ORGANIZER", "mailto:" + e.Organizer.Email,
                Param("CN", e.Organizer.Name), Param("DIR", e.Organizer.Directory), Param("SENT-BY", e.Organizer.SentBy));
        }

        Write(writer, "PRIORITY", e.Priority?.ToString(CultureInfo.InvariantCulture));
        Write(writer, "SEQUENCE", e.Sequence?.ToString(CultureInfo.InvariantCulture));
        Write(writer, "STATUS", EnumText(e.Status));
        Write(writer, "SUMMARY", Text(e.Summary));
        Write(writer, "TRANSP", Text(e.Transparency));
        Write(writer, "URL", e.Url?.OriginalString);
        Write(writer, "RECURRENCE-ID", Date(e.RecurrenceId));
        Write(writer, "RRULE", Rrule(e.RRule));
        foreach (var attach in e.Attachments ?? [])
        {
            // An attachment with neither bytes nor URI is still written, so it is read back too.
            Write(writer, "ATTACH", attach.Binary != null ? Convert.ToBase64String(attach.Binary) : attach.Uri?.OriginalString ?? string.Empty,
                Param("FMTTYPE", attach.FmtType), Param("ENCODING", attach.Encoding), Param("VALUE", attach.Value),
                Param("FILENAME", attach.FileName == null ? null : HttpUtility.UrlEncode(attach.FileName)), Param("FILEHASH", attach.FileHash));
        }

        foreach (var attendee in e.Attendees ?? [])
        {
            Write(writer, "ATTENDEE", "mailto:" + attendee.Email,
                Param("CN", attendee.Name), Param("CUTYPE", EnumText(attendee.CuType)), Param("ROLE", EnumText(attendee.Role)),
                Param("PARTSTAT", EnumText(attendee.PartStat)), Param("RSVP", attendee.Rsvp?.ToString().ToUpperInvariant()),
                Param("MEMBER", attendee.Member), Param("DELEGATED-TO", attendee.DelegatedTo), Param("DELEGATED-FROM", attendee.DelegatedFrom),
                Param("SENT-BY", attendee.SentBy), Param("DIR", attendee.Dir), Param("LANGUAGE", attendee.Lang));
        }

        // Each category is escaped before joining, so a comma inside one becomes \, while the
        // joining commas stay as separators.
        Write(writer, "CATEGORIES", e.Categories == null ? null : string.Join(',', e.Categories.Select(Text)));
        foreach (var comment in e.Comments ?? [])
        {
            Write(writer, "COMMENT", Text(comment));
        }

        foreach (var contact in e.Contacts ?? [])
        {
            Write(writer, "CONTACT", Text(contact));
        }

        // Each date goes through Date without the date-only flag, so every item carries a time,
        // with Z only when its Kind is Utc.
        Write(writer, "EXDATE", e.ExDate == null ? null : string.Join(',', e.ExDate.Select(x => Date(x))));
        Write(writer, "REQUEST-STATUS", Text(e.RequestStatus));
        Write(writer, "RELATED-TO", Text(e.RelatedTo));
        Write(writer, "RESOURCES", e.Resources == null ? null : string.Join(',', e.Resources.Select(Text)));
        if (e.RDate != null)
        {
            // RDATE items are kept as raw dates or periods, so they are written as they are.
            Write(writer, "RDATE", string.Join(',', e.RDate.Items ?? []),
                Param("VALUE", EnumSerializer<Enums.RecurrentDateTimeType>.GetText(e.RDate.Value)),
                Param("TZID", string.IsNullOrEmpty(e.RDate.TZid) ? null : e.RDate.TZid));
        }

        writer.Write("END:VEVENT\r\n");
    }

    /// <summary>
    /// Writes NAME;PARAM=value:value, skipping null parameters; nothing is written for a null value.
    /// </summary>
    private static void Write(TextWriter writer, string name, string? value, params string?[] parameters)
    {
        // An empty string is not null, so it still gives a line such as NAME: with nothing after
        // the colon.
        if (value == null) return;
        writer.Write(name);
        foreach (var parameter in parameters.Where(x => x != null))
        {
            writer.Write(';');
            writer.Write(parameter);
        }

        writer.Write(':');
        writer.Write(value);
        writer.Write("\r\n");
    }

    /// <summary>
    /// A value holding ':', ';' or ',' is quoted, so the parser does not split it.
    /// </summary>
    private static string? Param(string name, string? value)
    {
        return value == null ? null : Param(name, [value]);
    }

    private static string? Param(string name, List<string>? values)
    {
        // For example CN with Bob, Jr becomes CN="Bob, Jr", while ROLE with CHAIR stays CHAIR.
        return values == null ? null : name + "=" + string.Join(',', values.Select(x => x.IndexOfAny([':', ';', ',']) >= 0 ? $"\"{x}\"" : x));
    }

    private static string? Text(string? text)
    {
        // Backslashes are doubled first so that the escapes added afterwards are not doubled
        // again, and CRLF is replaced before LF so a Windows line break becomes one \n rather than
        // two; e.g. a;b CRLF c becomes a\;b\nc.
        return text?.Replace("\\", "\\\\").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace(",", "\\,").Replace(";", "\\;");
    }

    private static string? EnumText<T>(T? value) where T : struct, Enum
    {
        // The text is the member's EnumValue text or else its upper-cased name, e.g.
        // AttendeeRole.OptParticipant gives OPT-PARTICIPANT and Method.Request gives REQUEST.
        return value == null ? null : EnumSerializer<T>.GetText(value.Value);
    }

    private static string? Date(DateTime? value, bool onlyDate = false)
    {
        // A date-only value uses yyyyMMdd; otherwise UTC values end in Z and Local or Unspecified
        // ones do not, e.g. 15 July 2024 08:00 Unspecified gives 20240715T080000.
        var format = onlyDate ? "yyyyMMdd" : value?.Kind == DateTimeKind.Utc ? "yyyyMMdd'T'HHmmss'Z'" : "yyyyMMdd'T'HHmmss";
        return value?.ToString(format, CultureInfo.InvariantCulture);
    }

    private static string? Offset(TimeSpan? offset)
    {
        // A custom TimeSpan format drops the sign, so it is put in front: 2 hours gives +0200 and
        // minus 5 hours 30 gives -0530.
        return offset == null ? null : (offset < TimeSpan.Zero ? "-" : "+") + offset.Value.ToString("hhmm", CultureInfo.InvariantCulture);
    }

    private static string? Rrule(Recurrence? rule)
    {
        if (rule == null) return null;
        string? Ints(int[]? values) => values == null ? null : string.Join(',', values.Select(x => x.ToString(CultureInfo.InvariantCulture)));
        // Parts are written in this fixed order whatever order the rule was read in, e.g.
        // BYMONTH=10;BYDAY=-1SU comes back as BYDAY=-1SU;BYMONTH=10.
        var fields = new[]
        {
            ("FREQ", EnumText(rule.Frequency)), ("UNTIL", Date(rule.Until)), ("COUNT", rule.Count?.ToString(CultureInfo.InvariantCulture)),
            ("INTERVAL", rule.Interval?.ToString(CultureInfo.InvariantCulture)), ("BYDAY", rule.ByDay == null ? null : string.Join(',', rule.ByDay)),
            ("BYMONTHDAY", Ints(rule.ByMonthDay)), ("BYYEARDAY", Ints(rule.ByYearDay)), ("BYWEEKNO", Ints(rule.ByWeekNo)),
            ("BYMONTH", Ints(rule.ByMonth)), ("BYSETPOS", Ints(rule.BySetPos)), ("WKST", rule.WeekStart)
        };
        // Null parts are dropped; if every part is null the result is an empty string, which Write
        // still emits as an RRULE line with no value.
        return string.Join(';', fields.Where(x => x.Item2 != null).Select(x => $"{x.Item1}={x.Item2}"));
    }
}
