/*
 * Named tree node: Name is fixed at construction, while the property and child-node lists stay
 * null until assigned.
 */
using System.Diagnostics;

namespace DalbeVia.iCalendar.Serialization.Entities
{
    [DebuggerDisplay("{Name}")]
    public class Node
    {
        public Node(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public List<Property>? Properties { get; set; }
        public List<Node>? Children { get; set; }
    }
}
