namespace DalbeVia.iCalendar.Serialization.Parsing;

/// <summary>
/// What the line being read will become once it is complete.
/// </summary>
internal enum CalendarTreeTokenType
{
    Node,
    Property,
    EndNode
}
