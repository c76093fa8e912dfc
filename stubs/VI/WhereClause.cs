// Part of the stand-in for the identity-manager database (VI.DB): evaluates the where-clause text
// that SqlFormatter writes (comparisons, IS [NOT] NULL, [NOT] IN, [NOT] LIKE, bit tests, AND, OR,
// NOT, parentheses) against one in-memory row, with SQL's rule that a comparison with NULL is false.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace VI.DB
{
    internal class WhereClause
    {
        private readonly List<string> _tokens = new List<string>();
        private int _pos;
        private Func<string, object> _row;

        private WhereClause(string text) { Tokenize(text); }

        /// <summary>True when the row (column name to value) meets the clause; an empty clause meets every row.</summary>
        public static bool Matches(string clause, Func<string, object> row)
        {
            if (string.IsNullOrWhiteSpace(clause)) return true;
            var w = new WhereClause(clause) { _row = row };
            var result = w.Or();
            if (w._pos != w._tokens.Count) throw new FormatException("Unexpected '" + w._tokens[w._pos] + "' in where clause: " + clause);
            return result;
        }

        private void Tokenize(string s)
        {
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '\'')
                {
                    var sb = new StringBuilder("'");
                    i++;
                    while (true)
                    {
                        if (i >= s.Length) throw new FormatException("Unclosed string in where clause.");
                        if (s[i] == '\'') { if (i + 1 < s.Length && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
                        sb.Append(s[i++]);
                    }
                    _tokens.Add(sb.ToString());
                    continue;
                }
                if ("(),&=".IndexOf(c) >= 0) { _tokens.Add(c.ToString()); i++; continue; }
                if (c == '<' || c == '>')
                {
                    if (i + 1 < s.Length && (s[i + 1] == '=' || (c == '<' && s[i + 1] == '>'))) { _tokens.Add(s.Substring(i, 2)); i += 2; }
                    else { _tokens.Add(c.ToString()); i++; }
                    continue;
                }
                int start = i;
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '.' || s[i] == '-')) i++;
                if (i == start) throw new FormatException("Unexpected character '" + c + "' in where clause.");
                _tokens.Add(s.Substring(start, i - start));
            }
        }

        private string Peek(int ahead = 0) { return _pos + ahead < _tokens.Count ? _tokens[_pos + ahead] : null; }
        private bool Is(string word, int ahead = 0) { return string.Equals(Peek(ahead), word, StringComparison.OrdinalIgnoreCase); }
        private string Next() { if (_pos >= _tokens.Count) throw new FormatException("Where clause ends too early."); return _tokens[_pos++]; }
        private void Expect(string t) { if (!string.Equals(Next(), t, StringComparison.OrdinalIgnoreCase)) throw new FormatException("Expected '" + t + "' in where clause."); }

        private bool Or()
        {
            bool r = And();
            while (Is("OR")) { _pos++; bool b = And(); r = r || b; }
            return r;
        }

        private bool And()
        {
            bool r = Unary();
            while (Is("AND")) { _pos++; bool b = Unary(); r = r && b; }
            return r;
        }

        private bool Unary()
        {
            if (Is("NOT")) { _pos++; return !Unary(); }
            if (Is("(") && !Is("&", 2)) { _pos++; bool r = Or(); Expect(")"); return r; }
            return Predicate();
        }

        private object Operand()
        {
            if (Is("("))
            {
                _pos++;
                var left = Operand();
                Expect("&");
                var right = Operand();
                Expect(")");
                if (left == null || right == null) return null;
                return Convert.ToInt64(left, CultureInfo.InvariantCulture) & Convert.ToInt64(right, CultureInfo.InvariantCulture);
            }
            var t = Next();
            if (t.StartsWith("'")) return t.Substring(1);
            if (string.Equals(t, "NULL", StringComparison.OrdinalIgnoreCase)) return null;
            decimal d;
            if (decimal.TryParse(t, NumberStyles.Number, CultureInfo.InvariantCulture, out d)) return d;
            return _row(t);
        }

        private bool Predicate()
        {
            var left = Operand();
            if (Is("IS"))
            {
                _pos++;
                bool not = Is("NOT");
                if (not) _pos++;
                Expect("NULL");
                return (left == null) != not;
            }
            bool negate = false;
            if (Is("NOT")) { _pos++; negate = true; }
            if (Is("IN"))
            {
                _pos++;
                Expect("(");
                bool found = false;
                while (true)
                {
                    var v = Operand();
                    if (left != null && v != null && Compare(left, v) == 0) found = true;
                    if (Is(",")) { _pos++; continue; }
                    Expect(")");
                    break;
                }
                if (left == null) return false;
                return found != negate;
            }
            if (Is("LIKE"))
            {
                _pos++;
                var pattern = Operand();
                if (left == null || pattern == null) return false;
                var rx = "^" + Regex.Escape(Convert.ToString(pattern, CultureInfo.InvariantCulture)).Replace("%", ".*").Replace("_", ".") + "$";
                return Regex.IsMatch(Convert.ToString(left, CultureInfo.InvariantCulture), rx, RegexOptions.IgnoreCase | RegexOptions.Singleline) != negate;
            }
            if (negate) throw new FormatException("NOT must be followed by IN or LIKE here.");
            var op = Next();
            var right = Operand();
            if (left == null || right == null) return false;
            int c = Compare(left, right);
            switch (op)
            {
                case "=": return c == 0;
                case "<>": return c != 0;
                case "<": return c < 0;
                case ">": return c > 0;
                case "<=": return c <= 0;
                case ">=": return c >= 0;
                default: throw new FormatException("Unknown operator '" + op + "' in where clause.");
            }
        }

        /// <summary>Compares a value with a literal in the value's own type; strings ignore case.</summary>
        internal static int Compare(object a, object b)
        {
            if (a is string || b is string && !(a is bool || a is DateTime || IsNumber(a)))
            {
                if (a is bool || b is bool) return Compare(ToBool(a), ToBool(b));
                return string.Compare(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
            }
            if (a is bool || b is bool) return ToBool(a).CompareTo(ToBool(b));
            if (a is DateTime || b is DateTime) return ToDate(a).CompareTo(ToDate(b));
            return Convert.ToDecimal(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(b, CultureInfo.InvariantCulture));
        }

        private static int Compare(bool a, bool b) { return a.CompareTo(b); }

        private static bool IsNumber(object o) { return o is int || o is long || o is short || o is byte || o is decimal || o is double || o is float; }

        private static bool ToBool(object o)
        {
            if (o is bool) return (bool)o;
            var s = Convert.ToString(o, CultureInfo.InvariantCulture);
            return s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
        }

        private static DateTime ToDate(object o)
        {
            return o is DateTime ? (DateTime)o : DateTime.Parse(Convert.ToString(o, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }
    }
}
