using System.Reflection;

namespace DalbeVia.iCalendar.Attributes
{
    /// <summary>
    /// Maps enum members to and from their iCalendar text: the member's EnumValue text, else its
    /// name upper-cased.
    /// </summary>
    public static class EnumSerializer<T> where T : Enum
    {
        private static readonly Dictionary<string, T> _values = new(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<T, string> _texts = new();

        static EnumSerializer()
        {
            foreach (var field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var text = field.GetCustomAttribute<EnumValueAttribute>()?.Text ?? field.Name.ToUpperInvariant();
                var value = (T)field.GetValue(null)!;
                _values[text] = value;
                _texts[value] = text;
            }
        }

        /// <summary>
        /// Case is ignored; empty or unknown text gives default(T), so an absent value never throws.
        /// </summary>
        public static T GetValue(string text)
        {
            return _values.TryGetValue(text, out var value) ? value : default!;
        }

        public static string GetText(T value)
        {
            return _texts[value];
        }
    }
}
