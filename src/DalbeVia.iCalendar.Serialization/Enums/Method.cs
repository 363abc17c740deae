namespace DalbeVia.iCalendar.Enums
{
    /// <summary>
    /// METHOD of a calendar, the iTIP methods that RFC 5545 refers to.
    /// </summary>
    public enum Method
    {
        Publish,
        Request,
        Reply,
        Add,
        Cancel,
        Refresh,
        Counter,
        DeclineCounter
    }
}
