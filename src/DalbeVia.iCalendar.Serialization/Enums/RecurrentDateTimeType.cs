namespace DalbeVia.iCalendar.Enums
{
    /// <summary>
    /// VALUE type of an RDATE.
    /// </summary>
    public enum RecurrentDateTimeType
    {
        Date,
        [EnumValue("DATE-TIME")]
        DateTime,
        Period
    }
}
