using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Torritix.QuickConnect.AdsiHelpers {
    /// <summary>
    /// Builds and takes apart distinguished names and ADsPaths ("LDAP://server/dn").
    /// </summary>
    public static class AdParser {
        const string DefaultProviderPrefix = "LDAP:";

        public static string GetAdsPathForDnS( string serverName, string dn ) {
            return GetAdsPathForDnS( DefaultProviderPrefix, serverName, dn );
        }

        /// <summary>
        /// "PREFIX//server/dn"; without a server "PREFIX//dn", without a DN "PREFIX//server". A "/" in
        /// the DN is escaped as "\/"; the schema paths ("schema", "schema/name") are kept as they are.
        /// </summary>
        public static string GetAdsPathForDnS( string providerPrefix, string serverName, string dn ) {
            dn = dn ?? string.Empty;
            bool isSchemaPath = dn.Equals( "schema", StringComparison.OrdinalIgnoreCase ) || dn.StartsWith( "schema/", StringComparison.OrdinalIgnoreCase );
            string path = isSchemaPath ? dn : dn.Replace( "/", "\\/" );
            var sb = new StringBuilder( providerPrefix ).Append( "//" );
            if ( !string.IsNullOrEmpty( serverName ) ) {
                sb.Append( serverName );
                if ( path.Length > 0 ) {
                    sb.Append( '/' );
                }
            }
            return sb.Append( path ).ToString();
        }

        /// <summary>The DN of an ADsPath: what follows the server (the whole rest of a serverless path), "\/" unescaped.</summary>
        public static string GetDnForAdsPathS( string adsPath ) {
            if ( string.IsNullOrEmpty( adsPath ) ) {
                return string.Empty;
            }
            int scheme = adsPath.IndexOf( "://", StringComparison.Ordinal );
            string rest = scheme < 0 ? adsPath : adsPath.Substring( scheme + 3 );
            if ( scheme >= 0 ) {
                int slash = rest.IndexOf( '/' );
                string first = slash < 0 ? rest : rest.Substring( 0, slash );
                if ( first.IndexOf( '=' ) < 0 && !first.StartsWith( "<" ) ) {
                    rest = slash < 0 ? string.Empty : rest.Substring( slash + 1 );
                }
            }
            return rest.Replace( "\\/", "/" );
        }

        public static string BuildRdnS( string namingAttribute, string value ) {
            return namingAttribute + "=" + EscapeValue( value );
        }

        public static string BuildDnS( string rdn, string parentDn ) {
            return string.IsNullOrEmpty( parentDn ) ? rdn : rdn + "," + parentDn;
        }

        public static string BuildDnS( string namingAttribute, string value, string parentDn ) {
            return BuildDnS( BuildRdnS( namingAttribute, value ), parentDn );
        }

        /// <summary>The first RDN of a DN ("CN=John Doe"), empty for an empty DN.</summary>
        public static string GetRdnForDnS( string dn ) {
            var parts = SplitDn( dn );
            return parts.Count == 0 ? string.Empty : parts[0];
        }

        /// <summary>The DN without its first RDN, empty for a single-RDN DN.</summary>
        public static string GetParentDnForDnS( string dn ) {
            return string.Join( ",", SplitDn( dn ).Skip( 1 ) );
        }

        /// <summary>The unescaped value of the first RDN ("John Doe" for "CN=John Doe,OU=People,...").</summary>
        public static string GetNameForDnS( string dn ) {
            string rdn = GetRdnForDnS( dn );
            int eq = IndexOfUnescaped( rdn, '=' );
            return eq < 0 ? UnescapeValue( rdn ) : UnescapeValue( rdn.Substring( eq + 1 ) );
        }

        /// <summary>The DNS name of the domain a DN lies in: its DC values joined by dots ("example.local").</summary>
        public static string GetDomainDnsNameS( string dn ) {
            return string.Join( ".", DomainComponents( dn ) );
        }

        /// <summary>The NetBIOS-style domain name of a DN: its first DC value in capitals.</summary>
        public static string GetNetbiosDomainNameS( string dn ) {
            var first = DomainComponents( dn ).FirstOrDefault();
            return first == null ? string.Empty : first.ToUpperInvariant();
        }

        /// <summary>
        /// The canonical name of a DN: the domain's DNS name, then the other RDN values from the top
        /// down, each after a "/" ("example.local/People/John Doe"; "example.local/" for the domain
        /// itself). A "/" inside a value is escaped as "\/".
        /// </summary>
        public static string GetCanonicalNameForDnS( string dn ) {
            var parts = SplitDn( dn );
            var names = parts.Where( p => !IsDomainComponent( p ) ).Select( p => GetNameForDnS( p ).Replace( "/", "\\/" ) ).Reverse().ToList();
            string domain = GetDomainDnsNameS( dn );
            return names.Count == 0 ? domain + "/" : domain + "/" + string.Join( "/", names );
        }

        /// <summary>The DN that binds an object by its GUID: "&lt;GUID=hex&gt;", the 16 bytes in storage order.</summary>
        public static string GetDnForObjectGuidS( Guid objectGuid ) {
            var sb = new StringBuilder( "<GUID=" );
            foreach ( byte b in objectGuid.ToByteArray() ) {
                sb.Append( b.ToString( "x2" ) );
            }
            return sb.Append( '>' ).ToString();
        }

        public static string GetDnForObjectGuidS( string objectGuid ) {
            return GetDnForObjectGuidS( new Guid( objectGuid ) );
        }

        /// <summary>Escapes a value for use in an RDN (RFC 4514): , + " \ &lt; &gt; ; = and a leading # or space, a trailing space.</summary>
        public static string EscapeValue( string value ) {
            if ( string.IsNullOrEmpty( value ) ) {
                return value;
            }
            var sb = new StringBuilder();
            for ( int i = 0; i < value.Length; i++ ) {
                char ch = value[i];
                if ( ",+\"\\<>;=".IndexOf( ch ) >= 0 || ( i == 0 && ( ch == '#' || ch == ' ' ) ) || ( i == value.Length - 1 && ch == ' ' ) ) {
                    sb.Append( '\\' );
                }
                sb.Append( ch );
            }
            return sb.ToString();
        }

        public static string UnescapeValue( string value ) {
            if ( string.IsNullOrEmpty( value ) || value.IndexOf( '\\' ) < 0 ) {
                return value;
            }
            var sb = new StringBuilder();
            for ( int i = 0; i < value.Length; i++ ) {
                if ( value[i] == '\\' && i + 1 < value.Length ) {
                    i++;
                    if ( i + 1 < value.Length && IsHex( value[i] ) && IsHex( value[i + 1] ) ) {
                        sb.Append( (char)Convert.ToInt32( value.Substring( i, 2 ), 16 ) );
                        i++;
                        continue;
                    }
                }
                sb.Append( value[i] );
            }
            return sb.ToString();
        }

        /// <summary>The RDNs of a DN, split at commas that are not escaped.</summary>
        public static IList<string> SplitDn( string dn ) {
            var parts = new List<string>();
            if ( string.IsNullOrEmpty( dn ) ) {
                return parts;
            }
            int start = 0;
            for ( int i = 0; i < dn.Length; i++ ) {
                if ( dn[i] == '\\' ) {
                    i++;
                }
                else if ( dn[i] == ',' ) {
                    parts.Add( dn.Substring( start, i - start ).Trim() );
                    start = i + 1;
                }
            }
            parts.Add( dn.Substring( start ).Trim() );
            return parts;
        }

        static IEnumerable<string> DomainComponents( string dn ) {
            return SplitDn( dn ).Where( IsDomainComponent ).Select( p => UnescapeValue( p.Substring( 3 ) ) );
        }

        static bool IsDomainComponent( string rdn ) {
            return rdn.StartsWith( "DC=", StringComparison.OrdinalIgnoreCase );
        }

        static int IndexOfUnescaped( string s, char ch ) {
            for ( int i = 0; i < s.Length; i++ ) {
                if ( s[i] == '\\' ) {
                    i++;
                }
                else if ( s[i] == ch ) {
                    return i;
                }
            }
            return -1;
        }

        static bool IsHex( char ch ) {
            return ( ch >= '0' && ch <= '9' ) || ( ch >= 'a' && ch <= 'f' ) || ( ch >= 'A' && ch <= 'F' );
        }
    }
}
