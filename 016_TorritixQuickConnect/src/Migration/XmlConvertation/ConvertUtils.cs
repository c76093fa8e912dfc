using System;

namespace Torritix.QuickConnect.Migration.XmlConvertation
{
    /// <summary>
    /// Defines additional classes which helps to perform data conversions in old service data.
    /// </summary>
    static class ConvertUtils
    {
        /// <summary>
        /// Decodes a base64 string that holds two-byte little-endian chars.
        /// </summary>
        /// <param name="s">Base64 string.</param>
        /// <returns>The decoded string.</returns>
        public static String Base64DecodeString(String s)
        {
            // Throws FormatException when s is not valid base64.
            Byte[] bytes = Convert.FromBase64String(s);
            // Each char takes two bytes, so an odd byte count cannot be decoded.
            if ((bytes.Length & 1) != 0) throw new ArgumentException();
            Char[] chars = new Char[bytes.Length >> 1];
            int i = 0, j = 0;
            for (; i < chars.Length; i++)
            {
                // The first byte of each pair is the low byte, e.g. bytes 0x41 0x00 give char
                // 0x0041.
                Int32 low = bytes[j++];
                Int32 hi = bytes[j++];
                chars[i] = (Char)(low | (hi << 8));
            }
            return new String(chars);
        }

    }
}
