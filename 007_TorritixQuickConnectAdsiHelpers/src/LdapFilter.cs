using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Torritix.QuickConnect.AdsiHelpers {
    /// <summary>
    /// The operators of an LDAP search filter (RFC 4515). GreaterThan and LessThan have no LDAP form
    /// of their own and are written as the negation of the opposite ordering match. EqualTo,
    /// EqualsTo and Equals stand for Equal, GreaterOrEqualThen for GreaterOrEqual.
    /// </summary>
    public enum LdapFilterOperator {
        And,
        Or,
        Not,
        Equal,
        Approx,
        GreaterOrEqual,
        LessOrEqual,
        GreaterThan,
        LessThan,
        EqualTo = Equal,
        EqualsTo = Equal,
        Equals = Equal,
        GreaterOrEqualThen = GreaterOrEqual
    }

    /// <summary>
    /// An LDAP search filter: built from comparisons, presence tests and And/Or/Not composites, or
    /// parsed from its string form; ToString gives the string that a DirectorySearcher takes.
    /// </summary>
    public class LdapFilter {
        readonly LdapFilterOperator op;
        readonly string attribute;
        readonly string value;
        readonly IList<LdapFilter> children;

        LdapFilter( LdapFilterOperator op, string attribute, string value, IList<LdapFilter> children ) {
            this.op = op;
            this.attribute = attribute;
            this.value = value;
            this.children = children;
        }

        public LdapFilterOperator Operator {
            get { return op; }
        }

        /// <summary>The members of an And/Or/Not filter; empty for a single test.</summary>
        public IList<LdapFilter> Children {
            get { return children ?? new LdapFilter[0]; }
        }

        /// <summary>(attribute op value); the value is escaped (RFC 4515: * ( ) \ NUL).</summary>
        public static LdapFilter CreateComparison( string attribute, LdapFilterOperator op, string value ) {
            if ( string.IsNullOrEmpty( attribute ) ) {
                throw new ArgumentNullException( "attribute" );
            }
            if ( op == LdapFilterOperator.And || op == LdapFilterOperator.Or || op == LdapFilterOperator.Not ) {
                throw new ArgumentException( "A comparison takes a comparison operator, not " + op + ".", "op" );
            }
            return new LdapFilter( op, attribute, EscapeValue( value ?? string.Empty ), null );
        }

        /// <summary>(attribute=*): the attribute has a value.</summary>
        public static LdapFilter CreatePresent( string attribute ) {
            if ( string.IsNullOrEmpty( attribute ) ) {
                throw new ArgumentNullException( "attribute" );
            }
            return new LdapFilter( LdapFilterOperator.Equal, attribute, "*", null );
        }

        /// <summary>
        /// (&amp;...), (|...) or (!...) of the given filters. Null members are left out; an And or Or of
        /// one member is that member. Not takes exactly one member.
        /// </summary>
        public static LdapFilter CreateComposite( LdapFilterOperator op, params LdapFilter[] filters ) {
            var members = ( filters ?? new LdapFilter[0] ).Where( f => f != null ).ToList();
            switch ( op ) {
                case LdapFilterOperator.And:
                case LdapFilterOperator.Or:
                    if ( members.Count == 0 ) {
                        throw new ArgumentException( "A composite filter needs at least one member.", "filters" );
                    }
                    return members.Count == 1 ? members[0] : new LdapFilter( op, null, null, members );
                case LdapFilterOperator.Not:
                    if ( members.Count != 1 ) {
                        throw new ArgumentException( "A Not filter takes exactly one member.", "filters" );
                    }
                    return new LdapFilter( op, null, null, members );
                default:
                    throw new ArgumentException( "A composite filter takes And, Or or Not, not " + op + ".", "op" );
            }
        }

        /// <summary>
        /// Reads a filter string; the outer parentheses may be left out ("objectClass=user"). Throws
        /// FormatException for unbalanced parentheses, an empty filter or a test without an operator.
        /// </summary>
        public static LdapFilter Parse( string filter ) {
            if ( filter == null ) {
                throw new ArgumentNullException( "filter" );
            }
            string s = filter.Trim();
            if ( !s.StartsWith( "(" ) ) {
                s = "(" + s + ")";
            }
            int pos = 0;
            var result = ParseFilter( s, ref pos );
            if ( pos != s.Length ) {
                throw new FormatException( "Unexpected text after the filter at " + pos + ": " + filter );
            }
            return result;
        }

        static LdapFilter ParseFilter( string s, ref int pos ) {
            if ( pos >= s.Length || s[pos] != '(' ) {
                throw new FormatException( "'(' expected at " + pos + ": " + s );
            }
            pos++;
            LdapFilter result;
            char ch = pos < s.Length ? s[pos] : '\0';
            if ( ch == '&' || ch == '|' || ch == '!' ) {
                pos++;
                var members = new List<LdapFilter>();
                while ( pos < s.Length && s[pos] == '(' ) {
                    members.Add( ParseFilter( s, ref pos ) );
                }
                var op = ch == '&' ? LdapFilterOperator.And : ch == '|' ? LdapFilterOperator.Or : LdapFilterOperator.Not;
                if ( members.Count == 0 || ( op == LdapFilterOperator.Not && members.Count != 1 ) ) {
                    throw new FormatException( "Wrong number of members in '" + ch + "' at " + pos + ": " + s );
                }
                result = new LdapFilter( op, null, null, members );
            }
            else {
                int end = pos;
                while ( end < s.Length && s[end] != ')' ) {
                    if ( s[end] == '(' ) {
                        throw new FormatException( "Unexpected '(' at " + end + ": " + s );
                    }
                    end++;
                }
                string item = s.Substring( pos, end - pos );
                pos = end;
                result = ParseItem( item );
            }
            if ( pos >= s.Length || s[pos] != ')' ) {
                throw new FormatException( "')' expected at " + pos + ": " + s );
            }
            pos++;
            return result;
        }

        static LdapFilter ParseItem( string item ) {
            int eq = item.IndexOf( '=' );
            if ( eq <= 0 ) {
                throw new FormatException( "Not a filter test: (" + item + ")" );
            }
            char before = item[eq - 1];
            var op = before == '>' ? LdapFilterOperator.GreaterOrEqual : before == '<' ? LdapFilterOperator.LessOrEqual : before == '~' ? LdapFilterOperator.Approx : LdapFilterOperator.Equal;
            string attribute = item.Substring( 0, op == LdapFilterOperator.Equal ? eq : eq - 1 ).Trim();
            if ( attribute.Length == 0 ) {
                throw new FormatException( "Not a filter test: (" + item + ")" );
            }
            // the value stays as written: it is already in filter form (escapes, substrings)
            return new LdapFilter( op, attribute, item.Substring( eq + 1 ), null );
        }

        public static string EscapeValue( string value ) {
            var sb = new StringBuilder();
            foreach ( char ch in value ) {
                switch ( ch ) {
                    case '*': sb.Append( "\\2a" ); break;
                    case '(': sb.Append( "\\28" ); break;
                    case ')': sb.Append( "\\29" ); break;
                    case '\\': sb.Append( "\\5c" ); break;
                    case '\0': sb.Append( "\\00" ); break;
                    default: sb.Append( ch ); break;
                }
            }
            return sb.ToString();
        }

        public override string ToString() {
            switch ( op ) {
                case LdapFilterOperator.And:
                    return "(&" + string.Concat( children.Select( c => c.ToString() ) ) + ")";
                case LdapFilterOperator.Or:
                    return "(|" + string.Concat( children.Select( c => c.ToString() ) ) + ")";
                case LdapFilterOperator.Not:
                    return "(!" + children[0] + ")";
                case LdapFilterOperator.Approx:
                    return "(" + attribute + "~=" + value + ")";
                case LdapFilterOperator.GreaterOrEqual:
                    return "(" + attribute + ">=" + value + ")";
                case LdapFilterOperator.LessOrEqual:
                    return "(" + attribute + "<=" + value + ")";
                case LdapFilterOperator.GreaterThan:
                    return "(!(" + attribute + "<=" + value + "))";
                case LdapFilterOperator.LessThan:
                    return "(!(" + attribute + ">=" + value + "))";
                default:
                    return "(" + attribute + "=" + value + ")";
            }
        }
    }
}
