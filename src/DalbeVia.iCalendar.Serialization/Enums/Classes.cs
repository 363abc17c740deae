namespace DalbeVia.iCalendar.Enums
{
    /// <summary>
    /// CLASS of a component; PUBLIC, the RFC 5545 default, comes first.
    /// </summary>
    public enum Classes
    {
        Public,
        Private,
        Confidential
    }
}
