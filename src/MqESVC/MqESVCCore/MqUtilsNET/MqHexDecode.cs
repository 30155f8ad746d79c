/*
 * Turns hex text, two digits per byte, back into a UTF-8 string; malformed hex throws
 * FormatException.
 */
using System;
using System.Text;

namespace MqUtilsNET
{
    public static class MqHexDecode
    {
        public static string Decode(string hex)
        {
            return Encoding.UTF8.GetString(Convert.FromHexString(hex));
        }
    }
}
