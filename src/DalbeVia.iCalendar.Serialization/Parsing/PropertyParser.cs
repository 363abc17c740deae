/*
 * Splits the text after a property name into parameters and a value. CalendarTreeParser passes its
 * own buffer array and a length. Characters are read from that array, while parameter names and
 * values collect in this instance's own pooled buffer. A state machine walks the parameters, and
 * at the first value character it hands the rest to ValueParser and returns.
 */
namespace DalbeVia.iCalendar.Serialization.Parsing;

internal class PropertyParser : AbstractParser
{
    /// <summary>
    /// True when the name ended with ';', so the text begins with a parameter name; otherwise it
    /// begins with the value.
    /// </summary>
    private readonly bool _hasParameters;
    /// <summary>
    /// Array owned by the caller; only the first _length characters belong to this property.
    /// </summary>
    private readonly char[] _chars;
    private readonly int _length;

    public PropertyParser(bool hasParameters, char[] chars, int length)
    {
        _hasParameters = hasParameters;
        _chars = chars;
        _length = length;
    }

    public Property Parse()
    {
        var prop = new Property();
        
        var state = _hasParameters ? PropertyParserState.BeginParameterName : PropertyParserState.Value;
        var i = 0;
        // The parameter being read. It is created at each parameter name and added to prop only
        // when its value list is ended by ';' or ':'.
        Parameter currentParameter = null;
        while (i < _length)
        {
            var ch = _chars[i];
            switch (state)
            {
                case PropertyParserState.BeginParameterName:
                    if (char.IsLetter(ch))
                    {
                        state = PropertyParserState.ParameterName;
                        currentParameter = new Parameter();
                        WriteCharToBuffer(ch);
                    }
                    else
                    {
                        throw new ParseException($"Unexpected symbol {ch}");
                    }

                    break;
                case PropertyParserState.ParameterName:
                    if (char.IsLetterOrDigit(ch) || ch == '-')
                    {
                        WriteCharToBuffer(ch);
                    }
                    else if (ch == '=')
                    {
                        currentParameter.Name = ExtractBuffer();
                        state = PropertyParserState.ParameterValue;
                    }
                    else
                    {
                        throw new ParseException($"Unexpected symbol {ch}");
                    }

                    break;
                case PropertyParserState.ParameterValue:
                    // A parameter value can hold several comma-separated items, e.g. 'A,B:' adds A
                    // and then B. A ';' starts the next parameter, and a ':' makes the next
                    // character the start of the property value.
                    switch (ch)
                    {
                        // The opening quote itself is not buffered; any text before it stays in
                        // the buffer and joins the quoted text.
                        case '"':
                            state = PropertyParserState.QuotedParameterValue;
                            break;
                        case ',':
                            currentParameter.Value.Add(ExtractBuffer());
                            break;
                        case ';':
                            currentParameter.Value.Add(ExtractBuffer());
                            prop.Parameters ??= new List<Parameter>();
                            prop.Parameters.Add(currentParameter);
                            state = PropertyParserState.BeginParameterName;
                            break;
                        case ':':
                            currentParameter.Value.Add(ExtractBuffer());
                            prop.Parameters ??= new List<Parameter>();
                            prop.Parameters.Add(currentParameter);
                            state = PropertyParserState.Value;
                            break;
                        default:
                            WriteCharToBuffer(ch);
                            break;
                    }

                    break;
                case PropertyParserState.QuotedParameterValue:
                    if (ch == '"')
                    {
                        // The quoted text stays in the buffer until the ',', ';' or ':' that
                        // follows, so it is added once.
                        state = PropertyParserState.ParameterValue;
                    }
                    else
                    {
                        // Commas, semicolons and colons inside quotes are kept as text, e.g. "a:b"
                        // gives the single value a:b.
                        WriteCharToBuffer(ch);
                    }

                    break;
                case PropertyParserState.Value:
                {
                    // Reached at the first value character, so ValueParser gets prop, the array,
                    // the start index i and _length, and the loop ends by returning.
                    using (var parser = new ValueParser())
                    {
                        parser.Parse(prop, _chars, i, _length);
                        return prop;
                    }
                }
            }

            i++;
        }

        // Reached only when the text ends before any value character, e.g. parameters with no
        // colon; a parameter whose list was not ended is then not added.
        return prop;
    }
}
