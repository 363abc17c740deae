/*
 * Turns the value part of an iCalendar property line into either a list of plain values or a list
 * of named fields, using a single character-by-character state machine in Parse. Text is collected
 * in the buffer inherited from AbstractParser and cut into list entries at commas. A leading run
 * of letters decides whether the input starts as a field name or as a plain value. At the end of
 * the input, leftover buffered text is flushed, and the final state decides whether the collected
 * list goes to the property's Value or to its last field.
 */
using System.Collections.Generic;
using DalbeVia.iCalendar.Serialization.Entities;

namespace DalbeVia.iCalendar.Serialization.Parsing
{
    /// <summary>
    /// Parses complex values of iCalendar property
    /// </summary>
    /// <remarks>
    /// This parser should handle something, which is not really supported by iCalendar standard,
    /// but can be human readable and will come handy from time to time:
    ///
    /// -- Several values with fields. For example:
    ///
    /// <code>
    /// ATTENDEE;ROLE=REQ-PARTICIPANT;RSVP=TRUE:mailto:john.doe@example.com,mailto:joe.smith@example.com
    /// </code>
    ///
    /// --. escaped with backslash (as newline):
    ///
    /// <code>
    /// TEXT\nWith\nLine\nBreaks
    /// </code>
    /// </remarks>
    public class ValueParser : AbstractParser
    {
        /// <summary>
        /// Results land on property: plain values in Value, fields in Fields; for example
        /// ROLE=REQ,OPT;RSVP=TRUE gives fields ROLE [REQ, OPT] and RSVP [TRUE], while
        /// mailto:a,mailto:b gives Value [mailto:a, mailto:b].
        /// </summary>
        public void Parse(Property property, char[] chars, int offset, int count)
        {
            var vs = ValueParserState.None;
            var i = offset;
            var fieldName = string.Empty;
            // Holds the comma-separated pieces of whatever is being read now; a new list replaces
            // it after each completed field, so two fields never share one list.
            var lineValues = new List<string>();
            while (i < count)
            {
                var c = chars[i];
                switch (vs)
                {
                    case ValueParserState.None:
                        if (char.IsLetter(c))
                        {
                            vs = ValueParserState.Name;
                            WriteCharToBuffer(c);
                        }
                        else
                        {
                            vs = ValueParserState.Value;
                            // The goto re-handles the same character in Value state, so a
                            // non-letter first character is kept rather than skipped.
                            goto case ValueParserState.Value;
                        }

                        break;

                    case ValueParserState.Name:
                        if (char.IsLetterOrDigit(c) || c == '-')
                        {
                            WriteCharToBuffer(c);
                        }
                        else if (c == ',')
                        {
                            // name of X-Attribute was the value
                            // here we write it to lineValue
                            vs = ValueParserState.Value;
                            lineValues.Add(ExtractBuffer());
                        }
                        else if (c == '=')
                        {
                            vs = ValueParserState.FieldValue;
                            fieldName = ExtractBuffer();
                            property.Fields ??= new List<PropertyField>();
                            // The field is added with no value yet; its list is attached when ';'
                            // or the end of input closes it.
                            property.Fields.Add(new PropertyField { Name = fieldName });
                        }
                        else
                        {
                            // if name is not a name
                            vs = ValueParserState.Value;
                            // Letters already buffered stay in the buffer, so mailto followed by
                            // ':' becomes the start of one plain value instead of a field name.
                            goto case ValueParserState.Value;
                        }

                        break;

                    case ValueParserState.Value:
                        if (c == '\\')
                        {
                            vs = ValueParserState.Slash;
                        }
                        else if (c == ',')
                        {
                            lineValues.Add(ExtractBuffer());
                        }
                        else
                        {
                            WriteCharToBuffer(c);
                        }

                        break;

                    case ValueParserState.Slash:
                        // Only n is translated, into a newline; any other escaped character,
                        // including a backslash or a comma, is written literally and does not
                        // split the value.
                        vs = ValueParserState.Value;
                        if (c == 'n')
                        {
                            WriteCharToBuffer('\n');
                        }
                        else
                        {
                            WriteCharToBuffer(c);
                        }

                        break;

                    case ValueParserState.FieldValue:
                        if (c == ';')
                        {
                            lineValues.Add(ExtractBuffer());
                            // write previous value to last field of property
                            property.Fields![^1].Value = lineValues;
                            vs = ValueParserState.FieldName;
                            lineValues = new List<string>();
                        }
                        else if (c == ',')
                        {
                            lineValues.Add(ExtractBuffer());
                        }
                        else
                        {
                            WriteCharToBuffer(c);
                        }

                        break;

                    case ValueParserState.FieldName:
                        if (c == '=')
                        {
                            fieldName = ExtractBuffer();
                            property.Fields ??= new List<PropertyField>();
                            // Value is set to the current list up front; FieldValue keeps filling
                            // that same list object, so the later assignment on ';' or at the end
                            // points to it again.
                            property.Fields.Add(new PropertyField { Name = fieldName, Value = lineValues });
                            vs = ValueParserState.FieldValue;
                        }
                        else
                        {
                            WriteCharToBuffer(c);
                        }

                        break;
                }

                ++i;
            }

            // Flushes the last piece, which has no trailing comma or semicolon to end it.
            if (_bufferPos > 0)
            {
                lineValues.Add(ExtractBuffer());
            }

            // The final state picks where the list goes; ending in FieldName, such as text after
            // ';' with no '=', or in None for empty input, assigns nothing.
            switch (vs)
            {
                // A name never followed by '=' was a plain value; a trailing lone backslash is
                // dropped.
                case ValueParserState.Name:
                case ValueParserState.Value:
                case ValueParserState.Slash:
                    property.Value = lineValues;
                    break;

                case ValueParserState.FieldValue:
                    if (property.Fields?.Count > 0)
                    {
                        property.Fields[^1].Value = lineValues;
                    }

                    break;
            }
        }
    }
}
