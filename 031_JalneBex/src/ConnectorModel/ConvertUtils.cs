/*
 * Encodes strings as Base64 of their UTF-16 code units and decodes them back. It also tests or
 * filters strings against the character ranges the XML specification allows. Surrogate pairs are
 * accepted only when they are complete and well ordered. The methods keep no shared state, so they
 * can be called in any order.
 */
using System;
using System.Text;

namespace JalneBex.ConnectorModel
{
    internal static class ConvertUtils
    {
        public static string Base64EncodeString(string s)
        {
            // Each char becomes two bytes, low byte first, so 'A' (0x0041) is written as 0x41,
            // 0x00 and the array is exactly twice the string length.
            byte[] chars = new byte[s.Length*2];
            int idx = 0;

            string ss = s;
            for (int strIdx = 0; strIdx < ss.Length; strIdx++)
            {
                char c = ss[strIdx];
                chars[idx++] = (byte) (c & 0xff);
                chars[idx++] = (byte) ((c & 0xff00) >> 8);
            }

            // InsertLineBreaks wraps the output every 76 characters. Convert.FromBase64String
            // ignores that whitespace, so Base64DecodeString still reads it back.
            return Convert.ToBase64String(chars, Base64FormattingOptions.InsertLineBreaks);
        }

        public static string Base64DecodeString(string s)
        {
            byte[] chars = Convert.FromBase64String(s);
            // An odd byte count cannot be split into whole UTF-16 code units, so it is rejected
            // rather than dropping the last byte.
            if ((chars.Length & 1) != 0) throw new ArgumentException();

            char[] resultChars = new char[chars.Length >> 1];
            int j = 0;
            for (int i = 0; i < resultChars.Length; i++)
            {
                byte b1 = chars[j++];
                byte b2 = chars[j++];
                // This reverses the encoder's byte order: bytes 0x41, 0x00 rebuild 0x0041, which
                // is 'A'.
                resultChars[i] = (char) (b1 | (b2 << 8));
            }

            return new string(resultChars);
        }

        public static bool IsValidXmlString(string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                // A single char passes if it is tab, LF, CR, 0x20–0xD7FF or 0xE000–0xFFFD.
                // Anything else is valid only as the first half of a surrogate pair.
                char ch = s[i];
                // See http://www.w3.org/TR/REC-xml/#charsets
                if ((ch >= ' ' && ch <= '\ud7ff')
                    || ch == '\t' || ch == '\n' || ch == '\r'
                    || ((ch >= '\ue000' && ch <= '\ufffd')))
                {
                    continue;
                }

                // The next char is consumed as the pair's second half, so a surrogate at the end
                // of the string returns false.
                i++;
                if (i >= s.Length) return false;

                char nextChar = s[i];
                if (!char.IsSurrogatePair(ch, nextChar)) return false;

                // A valid surrogate pair always converts to a value between 0x10000 and 0x10FFFF,
                // so every pair that reaches here passes the range check.
                int utf = char.ConvertToUtf32(ch, nextChar);
                if ((utf >= 0x10000) && (utf <= 0x10FFFF))
                {
                    continue;
                }

                return false;
            }

            return true;
        }

        public static string CorrectXmlStringToMakeValid(string s)
        {
            StringBuilder resultBuilder = new StringBuilder(s.Length);

            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                // See http://www.w3.org/TR/REC-xml/#charsets
                if ((ch >= ' ' && ch <= '\ud7ff')
                    || ch == '\t' || ch == '\n' || ch == '\r'
                    || ((ch >= '\ue000' && ch <= '\ufffd')))
                {
                    resultBuilder.Append(ch);
                    continue;
                }

                if (i + 1 < s.Length)
                {
                    char nextChar = s[i + 1];
                    if (char.IsSurrogatePair(ch, nextChar))
                    {
                        // The loop skips the low surrogate because it has already been handled
                        // together with the high one.
                        i++;
                        int utf = char.ConvertToUtf32(ch, nextChar);
                        if ((utf >= 0x10000) && (utf <= 0x10FFFF))
                        {
                            resultBuilder.Append(ch);
                            resultBuilder.Append(nextChar);
                        }
                    }
                }
            }

            return resultBuilder.ToString();
        }

        public static bool IsWhiteSpaceXmlString(string s)
        {
            // Null and empty strings count as not whitespace.
            if (s == null || s.Length == 0) return false;

            int i = 0;
            for (; i < s.Length; i++)
            {
                char ch = s[i];
                // char.IsWhiteSpace accepts more than XML's four whitespace characters, for
                // example U+00A0.
                if (!char.IsWhiteSpace(ch))
                {
                    break;
                }
            }

            if (i == s.Length) return true;
            return false;
        }
    }
}
