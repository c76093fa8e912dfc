// Part of the ADSI stand-in: reads an ADsPath ("LDAP://server[:port]/dn", "LDAP://dn", "EDMS://...")
// into provider, server and DN, and gives the LDAP URL that System.DirectoryServices binds.
using System;
using System.Globalization;

namespace Interop.ActiveDs {
    public sealed class AdsPath {
        public string Provider { get; private set; }
        public string Server { get; private set; }
        public string Dn { get; private set; }

        public bool IsSchema {
            get { return Dn.Equals( "schema", StringComparison.OrdinalIgnoreCase ) || Dn.StartsWith( "schema/", StringComparison.OrdinalIgnoreCase ); }
        }

        /// <summary>The class or attribute named after "schema/", or null for the schema container.</summary>
        public string SchemaName {
            get { return IsSchema && Dn.Length > 7 ? Dn.Substring( 7 ) : null; }
        }

        public bool IsRootDse {
            get { return Dn.Equals( "RootDSE", StringComparison.OrdinalIgnoreCase ); }
        }

        /// <summary>The GUID of a "&lt;GUID=...&gt;" DN (32 hex digits in storage order, or the dashed form).</summary>
        public Guid? Guid {
            get {
                if ( !Dn.StartsWith( "<GUID=", StringComparison.OrdinalIgnoreCase ) || !Dn.EndsWith( ">" ) ) {
                    return null;
                }
                string text = Dn.Substring( 6, Dn.Length - 7 );
                if ( text.Length == 32 && text.IndexOf( '-' ) < 0 ) {
                    var bytes = new byte[16];
                    for ( int i = 0; i < 16; i++ ) {
                        bytes[i] = byte.Parse( text.Substring( i * 2, 2 ), NumberStyles.HexNumber, CultureInfo.InvariantCulture );
                    }
                    return new Guid( bytes );
                }
                return new Guid( text );
            }
        }

        public static AdsPath Parse( string adsPath ) {
            var result = new AdsPath { Provider = "LDAP:", Server = string.Empty, Dn = string.Empty };
            if ( string.IsNullOrEmpty( adsPath ) ) {
                return result;
            }
            int colon = adsPath.IndexOf( "://", StringComparison.Ordinal );
            if ( colon < 0 ) {
                if ( adsPath.EndsWith( ":" ) ) {
                    result.Provider = adsPath.ToUpperInvariant();
                    return result;
                }
                throw new System.Runtime.InteropServices.COMException( "Invalid ADs path: " + adsPath, unchecked( (int)0x80005000 ) );
            }
            result.Provider = adsPath.Substring( 0, colon + 1 ).ToUpperInvariant();
            string rest = adsPath.Substring( colon + 3 );
            int slash = rest.IndexOf( '/' );
            string first = slash < 0 ? rest : rest.Substring( 0, slash );
            if ( first.IndexOf( '=' ) >= 0 || first.StartsWith( "<" ) ) {
                // serverless path: the whole rest is the DN
                result.Dn = rest;
            }
            else {
                result.Server = first;
                result.Dn = slash < 0 ? string.Empty : rest.Substring( slash + 1 );
            }
            result.Dn = result.Dn.Replace( "\\/", "/" );
            return result;
        }

        public AdsPath WithDn( string dn ) {
            return new AdsPath { Provider = Provider, Server = Server, Dn = dn };
        }

        /// <summary>The LDAP URL that System.DirectoryServices binds: the same server (this machine when none is named), the same DN, the RootDSE as the empty DN.</summary>
        public string LdapPath {
            get {
                string server = string.IsNullOrEmpty( Server ) ? "localhost" : Server;
                return "LDAP://" + server + "/" + ( IsRootDse ? string.Empty : Dn );
            }
        }

        public override string ToString() {
            return Provider + "//" + ( string.IsNullOrEmpty( Server ) ? string.Empty : Server + "/" ) + ( IsSchema ? Dn : Dn.Replace( "/", "\\/" ) );
        }
    }
}
