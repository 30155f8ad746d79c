/*
 * Two small conversions: a database-style value to an int, and Base64 text to UTF-8 text.
 */
using System;
using System.Text;

namespace MqCenCore
{
    public static class MqCenUtils
    {
        public static int IfNullL(object value)
        {
            if (value == null || value is DBNull)
                return 0;
            // Strings such as "2" are parsed; fractional numbers round to the nearest even
            // integer.
            return Convert.ToInt32(value);
        }

        public static string Decrypt(string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
    }
}
