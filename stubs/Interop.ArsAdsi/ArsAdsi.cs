// Stand-in for the management service's ADSI interop types (Interop.ArsAdsi): the SID/GUID lookup
// object (EDSILookup) and the connection's control settings (IEDM), only the members the code calls.
// Lookups search the LDAP server over System.DirectoryServices.
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Interop.ActiveDs;

namespace Interop.ArsAdsi {
    /// <summary>One object found by a lookup: its DN and the "DOMAIN\account" name it prints as.</summary>
    public interface EDSILookupInfo {
        string DN { get; }
        string PrintableName { get; }
    }

    public interface EDSILookupInfoList : IEnumerable {
        int Count { get; }
    }

    /// <summary>Finds objects by SID (objectSid) or GUID (objectGUID / entryUUID) under every naming context of a server.</summary>
    public class EDSILookupClass {
        AdsPath root;
        string user;
        string password;
        AuthenticationTypes auth;

        public void Initialize2( string adsPath, string userName, string password, int options ) {
            root = AdsPath.Parse( adsPath );
            user = userName;
            this.password = password;
            auth = (AuthenticationTypes)options;
        }

        public EDSILookupInfoList LookupSIDs( object[] sids ) {
            return Lookup( sids.Select( s => "(objectSid=" + Escape( (byte[])s ) + ")" ) );
        }

        public EDSILookupInfoList LookupGUIDs( object[] guids ) {
            return Lookup( guids.Select( g => {
                var guid = new Guid( (byte[])g );
                return "(|(objectGUID=" + Escape( (byte[])g ) + ")(entryUUID=" + guid.ToString( "D" ) + "))";
            } ) );
        }

        EDSILookupInfoList Lookup( IEnumerable<string> filters ) {
            if ( root == null ) {
                throw new COMException( "The lookup is not initialized.", unchecked( (int)0x8000FFFF ) );
            }
            var rootDse = new AdsObject( new DirectoryEntry( root.WithDn( "RootDSE" ).LdapPath, user, password, auth ) );
            var contexts = rootDse.ReadFromServer( "namingContexts" ).Select( c => c.ToString() ).ToList();
            var result = new InfoList();
            foreach ( var filter in filters ) {
                foreach ( var context in contexts ) {
                    try {
                        using ( var entry = new DirectoryEntry( root.WithDn( context ).LdapPath, user, password, auth ) )
                        using ( var searcher = new DirectorySearcher( entry, filter, new[] { "sAMAccountName", "cn" }, SearchScope.Subtree ) ) {
                            var found = searcher.FindOne();
                            if ( found != null ) {
                                string dn = AdsPath.Parse( found.Path ).Dn;
                                result.Items.Add( new Info( dn, PrintableName( dn, found ) ) );
                                break;
                            }
                        }
                    }
                    catch ( COMException ) {
                        throw;
                    }
                    catch ( Exception e ) {
                        throw AdsMarshal.ToComException( e );
                    }
                }
            }
            return result;
        }

        /// <summary>"DOMAIN\account": the first DC component of the DN in capitals, then sAMAccountName (cn where there is none).</summary>
        static string PrintableName( string dn, SearchResult found ) {
            string domain = dn.Split( ',' ).Select( p => p.Trim() )
                              .Where( p => p.StartsWith( "DC=", StringComparison.OrdinalIgnoreCase ) )
                              .Select( p => p.Substring( 3 ).ToUpperInvariant() ).FirstOrDefault() ?? string.Empty;
            var name = found.Properties.Contains( "sAMAccountName" ) ? found.Properties["sAMAccountName"][0] : found.Properties["cn"].Count > 0 ? found.Properties["cn"][0] : string.Empty;
            return domain + "\\" + name;
        }

        /// <summary>Bytes as an LDAP filter value (RFC 4515): each byte as \hh.</summary>
        static string Escape( byte[] bytes ) {
            var sb = new StringBuilder();
            foreach ( var b in bytes ) {
                sb.Append( '\\' ).Append( b.ToString( "x2" ) );
            }
            return sb.ToString();
        }

        sealed class Info : EDSILookupInfo {
            public Info( string dn, string printableName ) {
                DN = dn;
                PrintableName = printableName;
            }

            public string DN { get; private set; }
            public string PrintableName { get; private set; }
        }

        sealed class InfoList : EDSILookupInfoList {
            public readonly List<EDSILookupInfo> Items = new List<EDSILookupInfo>();

            public int Count {
                get { return Items.Count; }
            }

            public IEnumerator GetEnumerator() {
                return Items.GetEnumerator();
            }
        }
    }

    /// <summary>The connection's named control settings, sent by the service with each request of that connection.</summary>
    public interface IEDM {
        void set_Control( string name, bool critical, object value );
        object get_Control( string name );
    }

    public static class EdmExtensions {
        static readonly ConditionalWeakTable<DirectoryEntry, Edm> controls = new ConditionalWeakTable<DirectoryEntry, Edm>();

        /// <summary>The IEDM of an entry (what DirectoryEntry.NativeObject gives on the service's provider); settings live as long as the entry.</summary>
        public static IEDM GetEdmObject( this DirectoryEntry entry ) {
            return controls.GetValue( entry, e => new Edm() );
        }

        sealed class Edm : IEDM {
            readonly Dictionary<string, object> values = new Dictionary<string, object>( StringComparer.OrdinalIgnoreCase );

            public void set_Control( string name, bool critical, object value ) {
                values[name] = value;
            }

            public object get_Control( string name ) {
                object value;
                return values.TryGetValue( name, out value ) ? value : null;
            }
        }
    }
}
