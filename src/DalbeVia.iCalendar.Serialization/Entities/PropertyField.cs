/*
 * Named field of a Property, whose Value list starts empty, not null.
 */
namespace DalbeVia.iCalendar.Serialization.Entities
{
    public class PropertyField
    {
        public string? Name { get; set; }
        public List<string> Value { get; set; } = [];
    }
}
