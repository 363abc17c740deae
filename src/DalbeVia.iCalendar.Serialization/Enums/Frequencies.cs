namespace DalbeVia.iCalendar.Enums
{
    /// <summary>
    /// FREQ of a recurrence rule.
    /// </summary>
    public enum Frequencies
    {
        Secondly,
        Minutely,
        Hourly,
        Daily,
        Weekly,
        Monthly,
        Yearly
    }
}
