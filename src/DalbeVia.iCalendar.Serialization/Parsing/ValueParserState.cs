namespace DalbeVia.iCalendar.Serialization.Parsing;

/// <summary>
/// Where ValueParser is within a property value: a plain value, an escape, or NAME=value fields.
/// </summary>
internal enum ValueParserState
{
    None,
    Name,
    Value,
    Slash,
    FieldName,
    FieldValue
}
