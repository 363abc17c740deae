namespace DalbeVia.iCalendar.Serialization.Parsing;

/// <summary>
/// Where CalendarTreeParser is within a line; CR and LF mark a line break that may be a fold.
/// </summary>
internal enum CalendarTreeParserState
{
    None,
    Name,
    BeginNode,
    EndNode,
    Property,
    CR,
    LF
}
