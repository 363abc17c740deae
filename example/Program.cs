using DalbeVia.iCalendar.Serialization;
using DalbeVia.iCalendar.Serialization.Parsing;

// Reads an .ics file, prints its calendars and events, then writes each calendar back out.
if (args.Length == 0)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <file.ics>");
    return 1;
}

List<DalbeVia.iCalendar.Calendar> calendars;
try
{
    calendars = Serilaizer.Deserialize(args[0]);
}
catch (ParseException e)
{
    Console.Error.WriteLine(e.Message);
    return 1;
}

foreach (var calendar in calendars)
{
    Console.WriteLine($"VERSION {calendar.Version}, PRODID {calendar.ProdID}");
    foreach (var e in calendar.Events)
    {
        Console.WriteLine($"  {e.UID}: {e.Summary}, {e.Start:yyyy-MM-dd HH:mm} to {e.End:yyyy-MM-dd HH:mm}");
    }

    Serilaizer.Serialize(calendar, Console.Out);
}

return 0;
