/*
 * Named parameter with a string-list Value that starts empty, not null.
 */
namespace DalbeVia.iCalendar.Serialization.Entities
{
    public class Parameter
    {
        public string? Name { get; set; }
        public List<string> Value { get; set; } = [];
    }
}
