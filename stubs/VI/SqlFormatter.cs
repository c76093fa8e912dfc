// Stand-in for the SQL formatter of the identity-manager client library (VI.DB): turns typed
// comparisons into SQL where-clause text, which the in-memory database (Database.cs) evaluates.
// Written from the calls part 017 makes; not the vendor's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace VI.DB
{
    public enum ValType { String, Bool, Int, Long, Double, Decimal, Date, Binary, Byte, Short, Text }

    public enum CompareOperator { Equal, NotEqual, LowerThan, GreaterThan, Like, LowerOrEqual, GreaterOrEqual, BitsSet, NotLike, BitsNotSet }

    public interface ISqlFormatter
    {
        string Comparison(string column, object value, ValType type, CompareOperator op);
        string AndRelation(params string[] parts);
        string OrRelation(params string[] parts);
        string InClause(string column, ValType type, IEnumerable values);
        string InClause(string column, ValType type, params object[] values);
        string NotInClause(string column, ValType type, IEnumerable values);
        string NotInClause(string column, ValType type, params object[] values);
    }

    public class SqlFormatter : ISqlFormatter
    {
        public string Comparison(string column, object value, ValType type, CompareOperator op)
        {
            if (value == null || value is DBNull)
            {
                switch (op)
                {
                    case CompareOperator.Equal: return column + " IS NULL";
                    case CompareOperator.NotEqual: return column + " IS NOT NULL";
                    default: throw new ArgumentException("A null value can only be compared for (in)equality.");
                }
            }
            var v = FormatValue(value, type);
            switch (op)
            {
                case CompareOperator.Equal: return column + " = " + v;
                case CompareOperator.NotEqual: return column + " <> " + v;
                case CompareOperator.LowerThan: return column + " < " + v;
                case CompareOperator.GreaterThan: return column + " > " + v;
                case CompareOperator.LowerOrEqual: return column + " <= " + v;
                case CompareOperator.GreaterOrEqual: return column + " >= " + v;
                case CompareOperator.Like: return column + " LIKE " + v;
                case CompareOperator.NotLike: return column + " NOT LIKE " + v;
                case CompareOperator.BitsSet: return "(" + column + " & " + v + ") = " + v;
                case CompareOperator.BitsNotSet: return "(" + column + " & " + v + ") = 0";
                default: throw new ArgumentOutOfRangeException("op");
            }
        }

        public string AndRelation(params string[] parts) { return Join(parts, " AND "); }

        public string OrRelation(params string[] parts) { return Join(parts, " OR "); }

        public string InClause(string column, ValType type, IEnumerable values) { return List(column, " IN ", type, values); }

        public string InClause(string column, ValType type, params object[] values) { return InClause(column, type, (IEnumerable)values); }

        public string NotInClause(string column, ValType type, IEnumerable values) { return List(column, " NOT IN ", type, values); }

        public string NotInClause(string column, ValType type, params object[] values) { return NotInClause(column, type, (IEnumerable)values); }

        private static string Join(string[] parts, string op)
        {
            var used = (parts ?? new string[0]).Where(p => !string.IsNullOrEmpty(p)).ToList();
            if (used.Count == 0) return string.Empty;
            if (used.Count == 1) return used[0];
            return string.Join(op, used.Select(p => "(" + p + ")"));
        }

        private static string List(string column, string op, ValType type, IEnumerable values)
        {
            var items = values.Cast<object>().Select(v => FormatValue(v, type)).ToList();
            // An empty list matches nothing (IN) or everything (NOT IN).
            if (items.Count == 0) return op == " IN " ? "1 = 0" : "1 = 1";
            return column + op + "(" + string.Join(", ", items) + ")";
        }

        public static string FormatValue(object value, ValType type)
        {
            if (value == null || value is DBNull) return "NULL";
            switch (type)
            {
                case ValType.Bool: return Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? "1" : "0";
                case ValType.Int:
                case ValType.Long:
                case ValType.Short:
                case ValType.Byte:
                case ValType.Double:
                case ValType.Decimal:
                    return Convert.ToDecimal(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                case ValType.Date:
                    return Quote(Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                default:
                    return Quote(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }

        private static string Quote(string s) { return "'" + s.Replace("'", "''") + "'"; }
    }
}
