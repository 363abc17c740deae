/*
 * Carries the message for malformed calendar text found by the parsers.
 */
namespace DalbeVia.iCalendar.Serialization.Parsing;

public class ParseException : Exception
{
    public ParseException(string message) : base(message)
    {
    }
}
