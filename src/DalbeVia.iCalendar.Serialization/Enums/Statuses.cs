namespace DalbeVia.iCalendar.Enums
{
    /// <summary>
    /// STATUS of an event, a to-do or a journal entry.
    /// </summary>
    public enum Statuses
    {
        Tentative,
        Confirmed,
        Cancelled,
        [EnumValue("NEEDS-ACTION")]
        NeedsAction,
        Completed,
        [EnumValue("IN-PROCESS")]
        InProcess,
        Draft,
        Final
    }
}
