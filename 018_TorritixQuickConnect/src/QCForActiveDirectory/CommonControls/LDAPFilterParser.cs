/*
 * Checks whether text is a well-formed LDAP search filter by parsing it recursively into a tree of
 * LDAPFilterParser nodes. Each node holds an operator and either child filters or an attribute
 * name and value. Parse starts at InternalParse, which sends parenthesized text to
 * ParseCompositeFilter and anything else to ParseSimpleFilter. Every grammar error raises
 * InvalidLdapFilterException, which Parse turns into false. Separate static helpers escape and
 * unescape values as a backslash plus two hex digits, and LDAPFilterValidationRule wires Parse
 * into WPF binding validation.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Windows.Controls;

namespace Torritix.QuickConnect.QCForActiveDirectory.CommonControls
{
    // http://tools.ietf.org/html/rfc4511#section-4.5.1.7
    // http://msdn.microsoft.com/en-us/library/CC223242.aspx
    internal enum LdapFilterOperator
    {
        /// <summary>
        /// The first three kinds combine child filters; the rest compare an attribute with a value.
        /// </summary>
        And,
        Or,
        Not,
        Present,
        EqualityMatch,
        Substrings,
        GreaterOrEqual,
        LessOrEqual,
        ApproximateMatch,
        ExtensibleMatch
    }

    /// <summary>
    /// Thrown for every grammar error and carries no message; Parse only reports success or
    /// failure.
    /// </summary>
    internal class InvalidLdapFilterException : Exception
    {
        public InvalidLdapFilterException()
        {
        }
    }

    /// <summary>
    /// Splits a substring filter value on '*' into a leading part, middle parts and a trailing
    /// part. For example, ab*cd*ef*gh gives Initial ab, Any cd and ef, and Final gh; ToString joins
    /// them back with '*'.
    /// </summary>
    internal class LdapSubstrings
    {
        public LdapSubstrings(string value)
        {
            // A value that starts or ends with '*' yields an empty Initial or Final, so *x* gives
            // empty Initial, Any x and empty Final.
            string[] tempString = value.Split('*');

            _initial = tempString[0];
            if (tempString.Length > 1)
            {
                _final = tempString[tempString.Length - 1];
            }
            else
            {
                _final = string.Empty;
            }
            if (tempString.Length > 2)
            {
                string[] tempString2 = new string[tempString.Length - 2];
                // Copies only the middle pieces, skipping the first and last, before wrapping them
                // as a read-only list.
                Array.ConstrainedCopy(tempString, 1, tempString2, 0, tempString2.Length);
                _any = Array.AsReadOnly(tempString2);
            }
            else
            {
                _any = new string[0];
            }
        }

        public string Initial
        {
            get { return _initial; }
        }

        public System.Collections.Generic.IList<string> Any
        {
            get { return _any; }
        }

        public string Final
        {
            get { return _final; }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(_initial);
            sb.Append('*');
            foreach (string value in _any)
            {
                sb.Append(value);
                sb.Append('*');
            }
            sb.Append(_final);
            return sb.ToString();
        }

        private readonly string _initial;
        private readonly System.Collections.Generic.IList<string> _any;
        private readonly string _final;
    }

    // http://msdn.microsoft.com/ms188604
    public class LDAPFilterParser
    {
        /// <summary>
        /// Bounds recursion so deeply nested input is rejected. Each InternalParse call adds one
        /// level, and a parenthesized simple filter such as (cn=a) uses two.
        /// </summary>
        private const int MaxDepth = 100;

        // http://msdn.microsoft.com/en-us/library/aa746475.aspx
        public static readonly string ldapMatchingRuleBitAND = ":1.2.840.113556.1.4.803";
        public static readonly string ldapMatchingRuleBitOR = ":1.2.840.113556.1.4.804";

        /// <summary>
        /// The characters that EscapeStringValue rewrites as hex escapes.
        /// </summary>
        private static readonly char[] escapedCharacters =
            {
                '*', // based on RFC 2254
                '(', ')', '\\', '\0' // added for LDAP
            };

        private LdapFilterOperator _operator;
        private LdapSubstrings _substrings;
        /// <summary>
        /// Empty for leaf nodes; Not holds exactly one child, and And or Or hold at least one.
        /// </summary>
        private LDAPFilterParser[] _subfilters = new LDAPFilterParser[0];
        private string _name = string.Empty;
        private string _value = string.Empty;

        private LDAPFilterParser()
        {
        }

        /// <summary>
        /// Returns true only when the whole string parses, and the built tree is discarded. Any
        /// exception is swallowed and gives false, including one from a null string (filter.Length
        /// is read inside the try) or from empty input.
        /// </summary>
        public static bool Parse(string filter)
        {
            bool bRet = false;
            try
            {
                LDAPFilterParser obj = new LDAPFilterParser();
                obj.InternalParse(filter, 0, filter.Length, 0);
                bRet = true;
            }
            catch
            {}

            return bRet;
        }

        private void InternalParse(string filter, int start, int end, int depth)
        {
            // The check comes before the increment, so the hundredth nested call is the first to
            // fail.
            if (depth >= MaxDepth)
            {
                throw new InvalidLdapFilterException();
            }
            depth++;

            start = SkipSpaces(filter, start, end);
            // Text starting with '(' is composite, and a bare & or | without its own parentheses
            // is rejected. Anything else, including a leading quote, is read as a simple filter
            // such as cn=a.
            switch (filter[start])
            {
                case '(':
                    ParseCompositeFilter(filter, start, end, depth);
                    break;

                case '&':
                case '|':
                    throw new InvalidLdapFilterException(); // "missing parenthesis"

                case '\'':
                default:
                    ParseSimpleFilter(filter, start, end);
                    break;
            }
        }

        private void ParseCompositeFilter(string filter, int start, int end, int depth)
        {
            // The matching ')' may be followed only by spaces up to end, so (a=1)x fails. The
            // inner text then runs from just after '(' to just before ')'.
            int right = FindRightParenthesis(filter, start, end);
            CheckWhitespaceOnly(filter, right + 1, end);
            start = SkipSpaces(filter, start + 1, end);
            end = right;
            // Example: for (cn=a), right is 5, start moves to 1 and end to 5, so 'c' takes the
            // default branch.
            switch (filter[start])
            {
                case '&':
                    _operator = LdapFilterOperator.And;
                    _subfilters = ParseSubfilterSequence(filter, start + 1, end, depth);
                    break;

                case '|':
                    _operator = LdapFilterOperator.Or;
                    _subfilters = ParseSubfilterSequence(filter, start + 1, end, depth);
                    break;

                case '!':
                    _operator = LdapFilterOperator.Not;
                    start = SkipSpaces(filter, start + 1, end);
                    // Not takes exactly one child, parsed from the rest of the text inside the
                    // parentheses.
                    _subfilters = new[] { new LDAPFilterParser() };
                    _subfilters[0].InternalParse(filter, start, end, depth);
                    break;

                default:
                    // A parenthesis that holds a plain comparison is parsed into this same node,
                    // one level deeper.
                    InternalParse(filter, start, end, depth);
                    break;
            }
        }

        private void ParseSimpleFilter(string filter, int start, int end)
        {
            // The first '=' in range splits name from value. A missing '=' returns -1, and an '='
            // at start leaves no name; both fail the check below.
            int delimiterIndex = filter.IndexOf('=', start, end - start);
            if (delimiterIndex <= start)
            {
                throw new InvalidLdapFilterException(); // "wrong filter.ToString()"
            }
            _value = filter.Substring(delimiterIndex + 1, end - delimiterIndex - 1);
            delimiterIndex--;
            // The character just before '=' selects the operator. For example, cn>=5 gives
            // GreaterOrEqual, value 5 and name cn.
            switch (filter[delimiterIndex])
            {
                case '<':
                    _operator = LdapFilterOperator.LessOrEqual;
                    break;

                case '>':
                    _operator = LdapFilterOperator.GreaterOrEqual;
                    break;

                case '~':
                    _operator = LdapFilterOperator.ApproximateMatch;
                    break;

                case ':':
                    _operator = LdapFilterOperator.ExtensibleMatch;
                    break;

                default:
                    // With no operator character, the index moves back onto '=' so the name keeps
                    // its last character. The value then decides the kind: exactly * is Present,
                    // no * is EqualityMatch, and otherwise Substrings.
                    delimiterIndex++;
                    if (_value == "*")
                    {
                        _operator = LdapFilterOperator.Present;
                    }
                    else if (_value.IndexOf('*') < 0)
                    {
                        _operator = LdapFilterOperator.EqualityMatch;
                    }
                    else
                    {
                        _operator = LdapFilterOperator.Substrings;
                        _substrings = new LdapSubstrings(_value);
                    }
                    break;
            }
            // The name spans from start up to the operator character or '=', so it never contains
            // the operator; for example, (cn=a) gives cn.
            _name = filter.Substring(start, delimiterIndex - start);
        }

        /// <summary>
        /// Makes two passes over the same range. The first counts the top-level parenthesized
        /// elements and checks that each begins with '('; the second parses each element into its
        /// own node. For example, &amp;(a=1)(b=2) counts two, then parses (a=1) and (b=2)
        /// separately.
        /// </summary>
        private static LDAPFilterParser[] ParseSubfilterSequence(string filter, int start, int end, int depth)
        {
            // count sequence elements
            int sequenceLength = 0;
            for (int scan = start; scan < end; sequenceLength++)
            {
                scan = SkipSpaces(filter, scan, end);
                if (filter[scan] != '(')
                {
                    throw new InvalidLdapFilterException(); // expected '(' for next sequence element
                }
                scan = FindRightParenthesis(filter, scan, end) + 1;
            }
            // An And or Or with no elements, as in (&), is rejected.
            if (sequenceLength == 0)
            {
                throw new InvalidLdapFilterException(); // sequence is empty
            }

            // parse sequence
            LDAPFilterParser[] filters = new LDAPFilterParser[sequenceLength];
            int index = start;
            for (int sequenceIndex = 0; sequenceIndex < sequenceLength; sequenceIndex++)
            {
                index = SkipSpaces(filter, index, end);
                // subEnd is one past the element's closing ')', so each child sees only its own
                // parentheses.
                int subEnd = FindRightParenthesis(filter, index, end) + 1;
                filters[sequenceIndex] = new LDAPFilterParser();
                filters[sequenceIndex].InternalParse(filter, index, subEnd, depth);
                index = subEnd;
            }

            return filters;
        }

        /// <summary>
        /// Expects start on a '(' and tracks nesting to return the index of the ')' that closes it;
        /// in (a=(b)) it passes the inner pair and returns the last index. A backslash skips the
        /// next character, so escaped parentheses are not counted. Throws when there is no match
        /// before end.
        /// </summary>
        private static int FindRightParenthesis(string filter, int start, int end)
        {
            int depth = 1;
            start++; // skip left parenthesis
            for (; start < end; start++)
            {
                switch (filter[start])
                {
                    case '(':
                        depth++;
                        break;

                    case ')':
                        depth--;
                        if (depth == 0)
                        {
                            return start; // right parenthesis found
                        }
                        break;

                    case '\\':
                        start++; // skip escaped left parenthesis or right parenthesis
                        break;
                }
            }
            throw new InvalidLdapFilterException(); // "right paren not found"
        }

        /// <summary>
        /// Only the space character counts, so a tab or any other trailing text fails.
        /// </summary>
        private static void CheckWhitespaceOnly(string filter, int start, int end)
        {
            for (; start < end; start++)
            {
                if (filter[start] != ' ')
                {
                    throw new InvalidLdapFilterException();
                }
            }
        }

        /// <summary>
        /// Returns the first non-space index. Throws when the range is empty or all spaces, which
        /// is how empty input and missing parts fail.
        /// </summary>
        private static int SkipSpaces(string filter, int start, int end)
        {
            for (; start < end; start++)
            {
                if (filter[start] != ' ')
                {
                    return start;
                }
            }
            throw new InvalidLdapFilterException(); // "unexpected EOF"
        }

        /// <summary>
        /// Rewrites each character in escapedCharacters as a backslash plus the two lowercase hex
        /// digits of its code, so a*b becomes a\2ab. Returns the input string itself when none
        /// occur.
        /// </summary>
        public static string EscapeStringValue(string value)
        {
            int nextIndex = value.IndexOfAny(escapedCharacters);
            if (nextIndex < 0)
            {
                return value;
            }

            StringBuilder sb = new StringBuilder();
            int copyIndex = 0;
            do
            {
                // Copies the run before the special character, writes its escape, then searches on
                // from just after it.
                sb.Append(value, copyIndex, nextIndex - copyIndex);
                sb.AppendFormat(@"\{0:x2}", (int) value[nextIndex]);
                copyIndex = nextIndex + 1;
                nextIndex = value.IndexOfAny(escapedCharacters, copyIndex);
            } while (nextIndex >= 0);
            sb.Append(value, copyIndex, value.Length - copyIndex);
            return sb.ToString();
        }

        /// <summary>
        /// Without a backslash the string is returned unchanged. Otherwise escapes become raw bytes
        /// and the whole byte stream is decoded as UTF-8, so caf\c3\a9 yields café.
        /// </summary>
        public static string UnescapeStringValue(string value)
        {
            if (value.IndexOf('\\') < 0)
            {
                return value; // escapes not found
            }

            return new System.Text.UTF8Encoding(false).GetString(UnescapeBinaryValue(value));
        }

        /// <summary>
        /// Writes every byte, not only special ones, as a backslash and two lowercase hex digits,
        /// three characters per byte; bytes 0A FF give \0a\ff.
        /// </summary>
        public static string EscapeBinaryValue(byte[] value)
        {
            StringBuilder sb = new StringBuilder(value.Length * 3);
            foreach (byte t in value)
            {
                sb.Append('\\');
                int v = t >> 4;
                // The high nibble comes first, and nibble values 10 to 15 map to a to f.
                sb.Append((char) (v > 9 ? (ushort)('a' + v - 10) : (ushort)('0' + v)));
                v = t & 0xF;
                sb.Append((char) (v > 9 ? (ushort)('a' + v - 10) : (ushort)('0' + v)));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Accepts both letter cases and returns -1 for a non-hex character.
        /// </summary>
        private static int HexDigitToInt(char ch)
        {
            if ((ch >= '0') && (ch <= '9'))
            {
                return ch - '0';
            }
            else if ((ch >= 'a') && (ch <= 'f'))
            {
                return ch - 'a' + 10;
            }
            else if ((ch >= 'A') && (ch <= 'F'))
            {
                return ch - 'A' + 10;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Scans for a backslash followed by two hex digits and returns its index with the decoded
        /// byte. A backslash without two hex digits after it is passed over and stays literal.
        /// Returns -1 with a result of 0 when none remain.
        /// </summary>
        private static int IndexOfEscapedByte(string s, int startIndex, out byte result)
        {
            for (; startIndex < s.Length; startIndex++)
            {
                startIndex = s.IndexOf('\\', startIndex);
                if (startIndex < 0)
                {
                    break; // escape not found
                }

                // Needs two more characters after the backslash.
                if (startIndex + 2 >= s.Length)
                {
                    break; // no room for hex chars
                }

                int scan1 = HexDigitToInt(s[startIndex + 1]);
                if (scan1 >= 0)
                {
                    int scan2 = HexDigitToInt(s[startIndex + 2]);
                    if (scan2 >= 0)
                    {
                        result = (byte)((scan1 << 4) + scan2); // hex escape found
                        return startIndex;
                    }
                }
            }

            result = 0;
            return -1; // escape not found
        }

        /// <summary>
        /// Literal text between escapes is UTF-8 encoded, and each escape adds its one raw byte, so
        /// a\2ab gives 61 2A 62.
        /// </summary>
        public static byte[] UnescapeBinaryValue(string value)
        {
            Encoding encoding = new System.Text.UTF8Encoding(false);
            // GetMaxByteCount of the character count bounds the output, because a three-character
            // escape yields only one byte; the array is trimmed to the bytes written at the end.
            byte[] bytes = new byte[encoding.GetMaxByteCount(value.Length)];
            int length = 0, scan = 0;
            while (true)
            {
                byte prefix;
                int pos = IndexOfEscapedByte(value, scan, out prefix);
                if (pos < 0)
                {
                    length += encoding.GetBytes(value, scan, value.Length - scan, bytes, length);
                    break;
                }

                if (pos > scan)
                {
                    length += encoding.GetBytes(value, scan, pos - scan, bytes, length);
                }

                bytes[length] = prefix;
                length++;
                // Resumes scanning after the backslash and its two hex digits.
                scan = pos + 3;
            }
            Array.Resize(ref bytes, length);
            return bytes;
        }

        /// <summary>
        /// Rebuilds filter text from the tree, with each node in its own parentheses.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            WriteToString(sb);
            return sb.ToString();
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.Text.StringBuilder.Append(System.String)"
            , Justification="It is safe operation because of only ASCII constants.")]
        private void WriteToString(StringBuilder sb)
        {
            const string EqVariation = "=";
            sb.Append('(');
            // Names hold no operator character, so the operator is written back here. Substrings
            // writes the stored value whole rather than from its split parts, and Present writes
            // name=*.
            switch (_operator)
            {
                case LdapFilterOperator.And:
                    sb.Append('&');
                    foreach (LDAPFilterParser filter in _subfilters)
                    {
                        filter.WriteToString(sb);
                    }
                    break;

                case LdapFilterOperator.ApproximateMatch:
                    sb.Append(_name);
                    sb.Append("~=");
                    sb.Append(_value);
                    break;

                case LdapFilterOperator.EqualityMatch:
                case LdapFilterOperator.Substrings:
                    sb.Append(_name);
                    sb.Append(EqVariation);
                    sb.Append(_value);
                    break;

                case LdapFilterOperator.ExtensibleMatch:
                    sb.Append(_name);
                    sb.Append(":=");
                    sb.Append(_value);
                    break;

                case LdapFilterOperator.GreaterOrEqual:
                    sb.Append(_name);
                    sb.Append(">=");
                    sb.Append(_value);
                    break;

                case LdapFilterOperator.LessOrEqual:
                    sb.Append(_name);
                    sb.Append("<=");
                    sb.Append(_value);
                    break;

                case LdapFilterOperator.Not:
                    sb.Append('!');
                    _subfilters[0].WriteToString(sb);
                    break;

                case LdapFilterOperator.Or:
                    sb.Append('|');
                    foreach (LDAPFilterParser filter in _subfilters)
                    {
                        filter.WriteToString(sb);
                    }
                    break;

                case LdapFilterOperator.Present:
                    sb.Append(_name);
                    sb.Append(EqVariation + '*');
                    break;
            }
            sb.Append(')');
        }
    }

    // http://msdn.microsoft.com/ms188604
    public class LDAPFilterValidationRule : ValidationRule
    {
        public LDAPFilterValidationRule()
        {
        }

        /// <summary>
        /// Null, non-string or empty input is invalid; otherwise the result is valid exactly when
        /// Parse accepts the text.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string filter = value as string;
            if (!string.IsNullOrEmpty(filter))
            {
                return new ValidationResult(LDAPFilterParser.Parse(filter), "Incorrect input");
            }
            return new ValidationResult(false, "Parse failed");
        }
    }
}
