namespace DalbeVia.iCalendar.DataTypes
{
    /// <summary>
    /// An ATTACH: its parameters and either the decoded BASE64 bytes or the URI it points to.
    /// </summary>
    public class Attach
    {
        public string? FileHash { get; set; }
        public string? FileName { get; set; }
        public string? FmtType { get; set; }
        public string? Encoding { get; set; }
        public string? Value { get; set; }
        public byte[]? Binary { get; set; }
        public Uri? Uri { get; set; }
    }
}
