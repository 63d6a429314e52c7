using System.Globalization;

namespace System.IO
{
    /// <summary>
    /// Lenient number parsing for names read from the file system: text that is not a number
    /// gives 0.
    /// </summary>
    public static class StringParser
    {
        public static long GetLong(string text)
        {
            long value;
            return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0L;
        }
    }
}
