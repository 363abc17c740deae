namespace DalbeVia.iCalendar.Serialization.Parsing;

/// <summary>
/// Where PropertyParser is within the parameters and value of one property line.
/// </summary>
internal enum PropertyParserState
{
    BeginParameterName,
    ParameterName,
    ParameterValue,
    QuotedParameterValue,
    Value
}
