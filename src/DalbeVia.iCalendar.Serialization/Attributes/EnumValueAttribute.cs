namespace DalbeVia.iCalendar.Serialization.Attributes
{
    /// <summary>
    /// Names the iCalendar text of an enum member whose text is not simply its name upper-cased,
    /// such as REQ-PARTICIPANT.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumValueAttribute : Attribute
    {
        public EnumValueAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
