/*
 * Named property holding parameters, string values and named fields; every list is nullable and
 * stays null until assigned.
 */
using System.Diagnostics;

namespace DalbeVia.iCalendar.Serialization.Entities
{
    [DebuggerDisplay("{Name}")]
    public class Property
    {
        public string? Name { get; set; }
        public List<Parameter>? Parameters { get; set; }
        public List<string>? Value { get; set; }
        public List<PropertyField>? Fields { get; set; }

    }

}
