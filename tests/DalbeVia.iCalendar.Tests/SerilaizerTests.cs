/*
 * Round-trip tests for Serilaizer: a sample calendar with a zone the system does not know and two
 * events is read, checked value by value, written back and read again. Read and Write wrap the
 * text-based overloads so each test works in memory, and Calendar supplies the VCALENDAR header so
 * tests give only the body. Zone conversion is checked both for a zone built from the file's own
 * rules and for a system zone named by TZID.
 */
using System.Text.Json;
using DalbeVia.iCalendar.Enums;
using DalbeVia.iCalendar.Serialization;
using DalbeVia.iCalendar.Serialization.Parsing;

namespace DalbeVia.iCalendar.Tests;

public class SerilaizerTests
{
    // A zone the system does not know, so it is built from its own rules: +0100 in winter,
    // +0200 from the last Sunday of March to the last Sunday of October.
    private const string Zone = """
        BEGIN:VTIMEZONE
        TZID:My Zone
        BEGIN:STANDARD
        DTSTART:19701025T030000
        RRULE:FREQ=YEARLY;BYMONTH=10;BYDAY=-1SU
        TZOFFSETFROM:+0200
        TZOFFSETTO:+0100
        END:STANDARD
        BEGIN:DAYLIGHT
        DTSTART:19700329T020000
        RRULE:FREQ=YEARLY;BYMONTH=3;BYDAY=-1SU
        TZOFFSETFROM:+0100
        TZOFFSETTO:+0200
        END:DAYLIGHT
        END:VTIMEZONE
        """;

    /// <summary>
    /// The DESCRIPTION line is folded: its next line starts with a space, which the reader drops
    /// when joining; the first ATTENDEE quotes parameter values that hold a comma or colon.
    /// </summary>
    private const string Events = """
        BEGIN:VEVENT
        UID:ev1@example.com
        DTSTART;TZID=My Zone:20240715T100000
        DTEND;TZID=My Zone:20240715T110000
        SUMMARY:Planning\, part one
        DESCRIPTION:First line\nsecond line fol
         ded
        ATTENDEE;CN="Bob, Jr";ROLE=CHAIR;PARTSTAT=ACCEPTED;MEMBER="mailto:a@example.com","mailto:b@example.com":mailto:bob@example.com
        ATTENDEE;ROLE=OPT-PARTICIPANT;PARTSTAT=NEEDS-ACTION:mailto:eve@example.com
        RRULE:FREQ=WEEKLY;COUNT=5;BYDAY=MO,WE
        END:VEVENT
        BEGIN:VEVENT
        UID:ev2@example.com
        DTSTART;VALUE=DATE:20240801
        SUMMARY:Holiday
        RRULE:FREQ=DAILY;UNTIL=20240805
        END:VEVENT
        """;

    /// <summary>
    /// ReplaceLineEndings turns every line break, including those inside the raw string bodies,
    /// into CRLF, whatever line endings the source file has.
    /// </summary>
    private static string Calendar(string body) =>
        $"BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//Tests//EN\r\nMETHOD:REQUEST\r\n{body}\r\nEND:VCALENDAR\r\n".ReplaceLineEndings("\r\n");

    /// <summary>
    /// Raw strings have no trailing line break, so the "\n" between them keeps END:VTIMEZONE and
    /// BEGIN:VEVENT on separate lines.
    /// </summary>
    private static readonly string Sample = Calendar(Zone + "\n" + Events);

    /// <summary>
    /// Fails the test unless the text yields exactly one calendar.
    /// </summary>
    private static Calendar Read(string text) => Assert.Single(Serilaizer.Deserialize(new StringReader(text)));

    private static string Write(Calendar calendar)
    {
        var writer = new StringWriter();
        Serilaizer.Serialize(calendar, writer);
        return writer.ToString();
    }

    [Fact]
    public void Deserialize_ReadsZonesEventsAttendeesAndRules()
    {
        var calendar = Read(Sample);

        Assert.Equal(("2.0", "-//Tests//EN", Method.Request), (calendar.Version, calendar.ProdID, calendar.Method));
        var zone = Assert.Single(calendar.TimeZones);
        Assert.Equal("My Zone", zone.Tzid);
        Assert.Equal(["STANDARD", "DAYLIGHT"], zone.Select(x => x.Type));
        Assert.Equal(2, calendar.Events.Count);

        var first = calendar.Events[0];
        // 10:00 in My Zone in July falls under the +0200 daylight rule, so it is stored as 08:00;
        // DTEND 11:00 likewise becomes 09:00.
        Assert.Equal(new DateTime(2024, 7, 15, 8, 0, 0), first.Start);
        Assert.Equal(new DateTime(2024, 7, 15, 9, 0, 0), first.End);
        Assert.Equal("Planning, part one", first.Summary);
        // The escaped \n is read as a newline, and the fold joins fol and ded with no space
        // between them.
        Assert.Equal("First line\nsecond line folded", first.Description);
        Assert.Equal(["bob@example.com", "eve@example.com"], first.Attendees!.Select(x => x.Email));
        Assert.Equal([AttendeeRole.Chair, AttendeeRole.OptParticipant], first.Attendees!.Select(x => x.Role));
        Assert.Equal([AttendeePartStat.Accepted, AttendeePartStat.NeedsAction], first.Attendees!.Select(x => x.PartStat));
        Assert.Equal("Bob, Jr", first.Attendees![0].Name);
        Assert.Equal(["mailto:a@example.com", "mailto:b@example.com"], first.Attendees![0].Member!);
        Assert.Equal((Frequencies.Weekly, 5), (first.RRule!.Frequency, first.RRule.Count));
        Assert.Equal(["MO", "WE"], first.RRule.ByDay!);

        var allDay = calendar.Events[1];
        Assert.True(allDay.StartDateWithoutTime);
        Assert.Equal(new DateTime(2024, 8, 1), allDay.Start);
        // The all-day event has no DTEND line, so End stays null.
        Assert.Null(allDay.End);
        Assert.Equal(new DateTime(2024, 8, 5), allDay.RRule!.Until);
    }

    [Fact]
    public void Deserialize_ReadsAFileByName()
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, Sample);

        var calendar = Assert.Single(Serilaizer.Deserialize(path));

        Assert.Equal(["ev1@example.com", "ev2@example.com"], calendar.Events.Select(x => x.UID));
    }

    [Fact]
    public void Deserialize_MatchesEachEndToItsBeginInAnyCase()
    {
        // A lowercase end:vcalendar closes the uppercase BEGIN, and the last line needs no
        // trailing CRLF.
        Assert.Single(Serilaizer.Deserialize(new StringReader("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nend:vcalendar")));

        var text = "BEGIN:VCALENDAR\r\nBEGIN:VEVENT\r\nUID:1\r\nEND:VTODO\r\nEND:VCALENDAR\r\n";

        // END:VTODO does not match the open VEVENT, so reading throws, and the message names the
        // tag that was found.
        var error = Assert.Throws<ParseException>(() => Serilaizer.Deserialize(new StringReader(text)));
        Assert.Contains("VTODO", error.Message);
    }

    [Fact]
    public void Serialize_WritesTextThatReadsBackToTheSameValues()
    {
        var calendar = Read(Sample);

        var text = Write(calendar);
        var again = Read(text);

        // Comparing the JSON of the events checks every member at once, since Event has no value
        // equality of its own.
        Assert.Equal(JsonSerializer.Serialize(calendar.Events), JsonSerializer.Serialize(again.Events));
        // A second write must give the same text, so writing after a read is stable.
        Assert.Equal(text, Write(again));
        Assert.StartsWith("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//Tests//EN\r\nMETHOD:REQUEST\r\nBEGIN:VTIMEZONE\r\nTZID:My Zone\r\n", text);
        // The rule was read as BYMONTH=10;BYDAY=-1SU but comes out in the serializer's fixed part
        // order.
        Assert.Contains("\r\nTZOFFSETFROM:+0200\r\nTZOFFSETTO:+0100\r\nRRULE:FREQ=YEARLY;BYDAY=-1SU;BYMONTH=10\r\n", text);
        Assert.Contains("\r\nDTSTART:20240715T080000\r\n", text);
        Assert.Contains("\r\nSUMMARY:Planning\\, part one\r\n", text);
        Assert.Contains("\r\nDESCRIPTION:First line\\nsecond line folded\r\n", text);
        Assert.Contains("\r\nATTENDEE;CN=\"Bob, Jr\";ROLE=CHAIR;PARTSTAT=ACCEPTED;MEMBER=\"mailto:a@example.com\",\"mailto:b@example.com\":mailto:bob@example.com\r\n", text);
        Assert.Contains("\r\nATTENDEE;ROLE=OPT-PARTICIPANT;PARTSTAT=NEEDS-ACTION:mailto:eve@example.com\r\n", text);
        Assert.Contains("\r\nRRULE:FREQ=WEEKLY;COUNT=5;BYDAY=MO,WE\r\n", text);
        Assert.Contains("\r\nDTSTART;VALUE=DATE:20240801\r\n", text);
        Assert.EndsWith("END:VEVENT\r\nEND:VCALENDAR\r\n", text);
    }

    [Fact]
    public void Deserialize_AddsASystemZoneOnceUnderItsId()
    {
        var calendar = Read(Calendar("""
            BEGIN:VEVENT
            DTSTART;TZID=Europe/Berlin:20240715T100000
            DTEND;TZID=Europe/Berlin:20240715T110000
            END:VEVENT
            """));

        Assert.Equal("Europe/Berlin", Assert.Single(calendar.TimeZones).Tzid);
        // Berlin is at +0200 in July, so 10:00 local is 08:00.
        Assert.Equal(new DateTime(2024, 7, 15, 8, 0, 0), calendar.Events[0].Start);
        // Writing and reading again must not add a second copy of the Berlin zone.
        Assert.Equal(calendar.TimeZones.Count, Read(Write(calendar)).TimeZones.Count);
    }

    [Fact]
    public void Deserialize_StartsDaylightTimeOnTheLastSundayOfAZoneRule()
    {
        var calendar = Read(Calendar(Zone + "\n" + """
            BEGIN:VEVENT
            DTSTART;TZID=My Zone:20240328T100000
            DTEND;TZID=My Zone:20240115T100000
            END:VEVENT
            """));

        // 28 March 2024 is before the last Sunday of March, 31 March, so +0100 still holds and
        // 10:00 becomes 09:00; 15 January is also at +0100.
        Assert.Equal(new DateTime(2024, 3, 28, 9, 0, 0), calendar.Events[0].Start);
        Assert.Equal(new DateTime(2024, 1, 15, 9, 0, 0), calendar.Events[0].End);
    }
}
