/*
 * Provides helpers for two tasks. The first encodes strings as Base64 of their UTF-16 code units,
 * two bytes per char, low byte first, and decodes them back. The second checks or repairs strings
 * against the characters XML 1.0 allows, accepting supplementary characters only as well-formed
 * surrogate pairs.
 */
using System;
using System.Text;

namespace JalneBex.Common
{
    public static class StringUtility
    {
        public static string Base64EncodeString(string s)
        {
            // Two bytes per char; 'A' (0x0041) becomes 0x41, 0x00.
            byte[] bytes = new byte[s.Length << 1];
            int index = 0;
            foreach (char ch in s)
            {
                bytes[index++] = (byte)(ch & 0xFF);
                bytes[index++] = (byte)((ch & 0xFF00) >> 8);
            }
            // InsertLineBreaks splits the output every 76 characters; FromBase64String accepts
            // these line breaks when decoding.
            return Convert.ToBase64String(bytes, Base64FormattingOptions.InsertLineBreaks);
        }

        public static string Base64DecodeString(string s)
        {
            byte[] bytes = Convert.FromBase64String(s);
            // An odd byte count cannot form whole chars.
            if ((bytes.Length & 1) != 0)
                throw new ArgumentException();

            char[] chars = new char[bytes.Length >> 1];
            int index = 0;
            for (int i = 0; i < chars.Length; i++)
            {
                byte low = bytes[index++];
                byte high = bytes[index++];
                chars[i] = (char)(low | high << 8);
            }
            return new string(chars);
        }

        private static bool IsValidXmlChar(char ch)
        {
            // Surrogate code units fall outside these ranges, so callers handle them as pairs.
            return (ch >= 0x20 && ch <= 0xD7FF)
                || ch == '\t' || ch == '\n' || ch == '\r'
                || (ch >= 0xE000 && ch <= 0xFFFD);
        }

        public static bool IsValidXmlString(string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                if (IsValidXmlChar(ch))
                    continue;

                // Treats the current char as a high surrogate and consumes its partner; a lone
                // surrogate at the end fails.
                i++;
                if (i >= s.Length)
                    return false;

                char lowSurrogate = s[i];
                if (!char.IsSurrogatePair(ch, lowSurrogate))
                    return false;

                int codePoint = char.ConvertToUtf32(ch, lowSurrogate);
                if (codePoint < 0x10000 || codePoint > 0x10FFFF)
                    return false;
            }
            return true;
        }

        public static string CorrectXmlStringToMakeValid(string s)
        {
            StringBuilder result = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                if (IsValidXmlChar(ch))
                {
                    result.Append(ch);
                }
                else if (i + 1 < s.Length && char.IsSurrogatePair(ch, s[i + 1]))
                {
                    char lowSurrogate = s[i + 1];
                    int codePoint = char.ConvertToUtf32(ch, lowSurrogate);
                    if (codePoint >= 0x10000 && codePoint <= 0x10FFFF)
                    {
                        result.Append(ch);
                        result.Append(lowSurrogate);
                    }
                    // Skips the low surrogate just handled.
                    i++;
                }
            }
            return result.ToString();
        }
    }
}
