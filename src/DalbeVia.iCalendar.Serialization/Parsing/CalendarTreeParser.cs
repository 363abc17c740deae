/*
 * Reads calendar text character by character and builds a tree of nodes from BEGIN and END lines,
 * attaching each property line to the innermost open node. ProcessSymbol drives a state machine
 * whose text collects in the inherited buffer. A line is finished only when the next line starts
 * with a letter, and CompleteParseToken then turns the buffer into a node, a property (through
 * PropertyParser) or a closing step. Open nodes sit on a stack, and only outermost nodes reach
 * Result. Parse must run before Result is read, and it closes a trailing END line itself.
 */
using System.Linq;
using System.Text;
using DalbeVia.iCalendar.Serialization.Entities;

namespace DalbeVia.iCalendar.Serialization.Parsing;

public class CalendarTreeParser : AbstractParser
{
    private readonly TextReader _reader;

    /// <summary>
    /// State saved when a CR or LF arrives, restored when the next line begins with a space or tab
    /// so a folded line continues where it left off.
    /// </summary>
    private CalendarTreeParserState _prevState;

    public CalendarTreeParser(TextReader reader)
    {
        _reader = reader;
    }

    private readonly bool _ownsReader;

    /// <summary>
    /// The file opened here is closed when the parser is disposed.
    /// </summary>
    public CalendarTreeParser(string fileName) : this(new FileStream(fileName, FileMode.Open))
    {
        // Set after the chained constructors have built the reader; disposing the StreamReader
        // also closes the FileStream beneath it.
        _ownsReader = true;
    }

    public override void Dispose()
    {
        if (_ownsReader)
        {
            _reader.Dispose();
        }

        base.Dispose();
    }

    /// <summary>
    /// Falls back to UTF-8 when no encoding is given.
    /// </summary>
    public CalendarTreeParser(Stream stream, Encoding? encoding = null) : 
        this(new StreamReader(stream, encoding ?? new UTF8Encoding(false)))
    {
    }

    public bool Success { get; private set; }

    private readonly Stack<Node> _stack = new Stack<Node>();
    private readonly List<Node> _result = new List<Node>();

    /// <summary>
    /// Holds only top-level nodes; nested nodes are reached through each parent's Children.
    /// </summary>
    public List<Node> Result => _result;

    /// <summary>
    /// Returns a copy of the list made by ToList, so later changes to the parser's list do not
    /// affect it.
    /// </summary>
    public static List<Node> Parse(TextReader reader)
    {
        var parser = new CalendarTreeParser(reader);
        parser.Parse();
        return parser._result.ToList();
    }

    private CalendarTreeParserState _currState = CalendarTreeParserState.None;
    private bool _hasParameters;
    /// <summary>
    /// Zero-based index of the character being processed, used only in error messages.
    /// </summary>
    private int _cnt;
    /// <summary>
    /// Upper-cased property name, kept until CompleteParseToken assigns it, because by then the
    /// buffer holds only the parameters and value.
    /// </summary>
    private string _name;

    /// <summary>
    /// Feeds every character through ProcessSymbol; a ParseException stops the loop and leaves
    /// Success false.
    /// </summary>
    public void Parse()
    {
        var value = _reader.Read();
        _cnt = 0;
        while (value != -1)
        {
            var ch = (char) value;
            ProcessSymbol(ch);
            value = _reader.Read();
            _cnt++;
        }

        // only if end of file inside string end token - complete parse token
        if (_currState == CalendarTreeParserState.EndNode ||
            _currState == CalendarTreeParserState.LF)
        {
            // No following line exists to trigger CompleteParseToken, so the buffer is taken as
            // the END name here, and the top node is moved to Result only if its name matches,
            // e.g. input ending in END:VCALENDAR pops VCALENDAR.
            var endNodeName = ExtractBuffer();
            if (_stack.Count > 0 && _stack.Peek().Name.Equals(endNodeName, StringComparison.OrdinalIgnoreCase))
            {
                _result.Add(_stack.Pop());
            }
        }

        Success = true;
    }

    private void ProcessSymbol(char ch)
    {
        // A CRLF pair counts as one line break: a repeated CR keeps the saved state, and an LF
        // after a CR does not overwrite it.
        if (ch == '\r')
        {
            if (_currState != CalendarTreeParserState.CR)
            {
                _prevState = _currState;
                _currState = CalendarTreeParserState.CR;
            }
        }
        else if (ch == '\n')
        {
            if (_currState != CalendarTreeParserState.CR)
            {
                _prevState = _currState;
            }

            _currState = CalendarTreeParserState.LF;
        }
        else
        {
            switch (_currState)
            {
                // The state before any text has been read; the first character must be a letter.
                case CalendarTreeParserState.None:
                    if (char.IsLetter(ch))
                    {
                        _currState = CalendarTreeParserState.Name;
                        WriteCharToBuffer(ch);
                    }
                    else
                    {
                        throw new ParseException($"Unexpected symbol {ch} at pos {_cnt}");
                    }

                    break;
                case CalendarTreeParserState.Name:
                    // A colon ends the name: BEGIN and END switch to collecting a node name, and
                    // any other name is a property without parameters whose value follows.
                    if (ch == ':')
                    {
                        var s = ExtractBuffer().ToUpper();
                        if (s == "BEGIN")
                        {
                            _currState = CalendarTreeParserState.BeginNode;
                            _calendarTreeTokenType = CalendarTreeTokenType.Node;
                        }
                        else if (s == "END")
                        {
                            _currState = CalendarTreeParserState.EndNode;
                            _calendarTreeTokenType = CalendarTreeTokenType.EndNode;
                        }
                        else
                        {
                            _currState = CalendarTreeParserState.Property;
                            _hasParameters = false;
                            _calendarTreeTokenType = CalendarTreeTokenType.Property;
                            _name = s;
                        }
                    }
                    else if (ch == ';')
                    {
                        // A semicolon means parameters follow, so the name is taken now and the
                        // rest of the line, parameters and value together, is buffered for
                        // PropertyParser.
                        _currState = CalendarTreeParserState.Property;
                        _hasParameters = true;
                        _calendarTreeTokenType = CalendarTreeTokenType.Property;
                        _name = ExtractBuffer().ToUpper();
                    }
                    else if (char.IsLetterOrDigit(ch) || ch == '-' || ch == '_')
                    {
                        WriteCharToBuffer(ch);
                    }
                    else
                    {
                        throw new ParseException($"Unexpected symbol {ch} as pos {_cnt}");
                    }

                    break;
                case CalendarTreeParserState.BeginNode:
                case CalendarTreeParserState.EndNode:
                    // A node name after BEGIN: or END: may hold only letters, digits and hyphens.
                    if (char.IsLetterOrDigit(ch) || ch == '-')
                    {
                        WriteCharToBuffer(ch);
                    }
                    else
                    {
                        throw new ParseException($"Unexpected symbol {ch} as pos {_cnt}");
                    }

                    break;
                case CalendarTreeParserState.Property:
                    // Property text is buffered as is, including colons, semicolons and quotes;
                    // PropertyParser splits it later.
                    WriteCharToBuffer(ch);
                    break;
                case CalendarTreeParserState.CR:
                case CalendarTreeParserState.LF:
                    // After a line break, a space or tab marks a folded line: the break and that
                    // single whitespace character are dropped and the saved state resumes, so
                    // 'Hel', a break, then ' lo' buffers 'Hello'. A letter starts a new line,
                    // which first completes the pending token.
                    if (ch == '\t' || ch == ' ')
                    {
                        _currState = _prevState;
                    }
                    else if (char.IsLetter(ch))
                    {
                        CompleteParseToken();
                        _currState = CalendarTreeParserState.Name;
                        WriteCharToBuffer(ch);
                    }
                    else
                    {
                        throw new ParseException($"Unexpected symbol {ch} at pos {_cnt}");
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Set when a line's name is read and used when that line is completed, to choose what the
    /// buffer becomes.
    /// </summary>
    private CalendarTreeTokenType _calendarTreeTokenType;

    private void CompleteParseToken()
    {
        switch (_calendarTreeTokenType)
        {
            case CalendarTreeTokenType.Node:
                // The new node is linked to its parent at once, then pushed so that later lines
                // nest under it.
                var node = new Node(ExtractBuffer().ToUpper());
                if (_stack.Count > 0)
                {
                    var parent = _stack.Peek();
                    parent.Children ??= new List<Node>();
                    parent.Children.Add(node);
                }

                _stack.Push(node);
                break;
            case CalendarTreeTokenType.Property:
                if (_stack.Count > 0)
                {
                    // PropertyParser reads this parser's buffer array in place, so the position is
                    // reset only after it finishes, instead of extracting a string.
                    using (var parser = new PropertyParser(_hasParameters, _buffer, _bufferPos))
                    {
                        var property = parser.Parse();
                        property.Name = _name;
                        var peek = _stack.Peek();
                        peek.Properties ??= new List<Property>();
                        peek.Properties.Add(property);
                        _bufferPos = 0;
                    }
                }
                else
                {
                    throw new ParseException("No node in stack for property");
                }

                break;
            case CalendarTreeTokenType.EndNode:
                if (_stack.Count > 0)
                {
                    // The popped node must match the END name, ignoring case; only when the stack
                    // is then empty is the node a root and added to Result.
                    var str = ExtractBuffer();
                    var current = _stack.Pop();
                    if (!current.Name.Equals(str, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new ParseException($"The ending name '{str}' does not match the initial '{current.Name}'");
                    }

                    if (_stack.Count == 0)
                    {
                        _result.Add(current);
                    }
                }
                else
                {
                    throw new ParseException("No start node in stack");
                }

                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
