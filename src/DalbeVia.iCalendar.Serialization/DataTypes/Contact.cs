namespace DalbeVia.iCalendar.DataTypes
{
    /// <summary>
    /// An ORGANIZER: the address without its mailto: prefix and the CN, DIR and SENT-BY parameters.
    /// </summary>
    public class Contact
    {
        public string? Name { get; set; }
        public string? Directory { get; set; }
        public string? SentBy { get; set; }
        public string? Email { get; set; }
    }
}
