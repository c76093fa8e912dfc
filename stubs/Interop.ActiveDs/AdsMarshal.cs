// Stand-in for the COM runtime pieces that reach ADSI objects: Marshal.BindToMoniker on a provider
// prefix, DirectoryEntry.NativeObject / NativeGuid / Guid and Marshal.ReleaseComObject. Mono's
// System.DirectoryServices has no COM objects behind its entries (those members throw
// NotImplementedException there), so callers ask here instead and get objects that do their work
// over System.DirectoryServices against the LDAP server.
using System;
using System.DirectoryServices;
using System.Runtime.InteropServices;

namespace Interop.ActiveDs {
    public static class AdsMarshal {
        /// <summary>ADSI provider prefixes served here; each is reached over LDAP.</summary>
        static readonly string[] providers = { "LDAP:", "GC:", "EDMS:" };

        /// <summary>
        /// Binds a provider prefix such as "LDAP:" to its namespace object. An unknown prefix throws
        /// MK_E_SYNTAX, as a moniker that no provider registered does.
        /// </summary>
        public static object BindToMoniker( string monikerName ) {
            foreach ( var p in providers ) {
                if ( string.Equals( p, monikerName, StringComparison.OrdinalIgnoreCase ) ) {
                    return new AdsNamespace( p );
                }
            }
            throw new COMException( "Invalid syntax", unchecked( (int)0x800401E4 ) );
        }

        /// <summary>The objects handed out here hold no COM references; nothing is left to release.</summary>
        public static int ReleaseComObject( object o ) {
            return 0;
        }

        /// <summary>The ADSI object of an entry: an AdsObject, or a schema object for a ".../schema[/name]" path.</summary>
        public static object GetNativeObject( this DirectoryEntry entry ) {
            var path = AdsPath.Parse( entry.Path );
            if ( path.IsSchema ) {
                return AdsSchema.Open( path, entry.Username, AdsMarshal.PasswordOf( entry ), entry.AuthenticationType );
            }
            var ads = new AdsObject( entry );
            // a created child that is not committed yet exists only in its property cache
            var isNew = typeof( DirectoryEntry ).GetField( "_Nflag", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic );
            if ( isNew == null || !(bool)isNew.GetValue( entry ) ) {
                ads.EnsureBound();
            }
            return ads;
        }

        /// <summary>The entry's GUID: objectGUID where the directory holds one, else the LDAP entryUUID.</summary>
        public static Guid GetGuid( this DirectoryEntry entry ) {
            return new AdsObject( entry ).Guid;
        }

        /// <summary>
        /// The GUID of a search result's object: objectGUID where it came as 16 bytes, else the LDAP
        /// entryUUID (load "entryUUID" with the search; Mono hands binary values out as text), else
        /// Guid.Empty.
        /// </summary>
        public static Guid GetObjectGuid( this SearchResult result ) {
            var bytes = result.Properties.Contains( "objectGUID" ) ? result.Properties["objectGUID"][0] as byte[] : null;
            if ( bytes != null && bytes.Length == 16 ) {
                return new Guid( bytes );
            }
            return result.Properties.Contains( "entryUUID" ) ? new Guid( result.Properties["entryUUID"][0].ToString() ) : Guid.Empty;
        }

        /// <summary>The GUID as ADSI prints it: the 16 bytes in hex, in storage order.</summary>
        public static string GetNativeGuid( this DirectoryEntry entry ) {
            var bytes = entry.GetGuid().ToByteArray();
            return BitConverter.ToString( bytes ).Replace( "-", string.Empty ).ToLowerInvariant();
        }

        /// <summary>A DirectoryEntry on the object that an IADs stands for (new DirectoryEntry(adsObject)).</summary>
        public static DirectoryEntry ToDirectoryEntry( IADs ads ) {
            var o = ads as AdsObject;
            if ( o != null ) {
                return new DirectoryEntry( o.Entry.Path, o.Entry.Username, AdsMarshal.PasswordOf( o.Entry ), o.Entry.AuthenticationType );
            }
            return new DirectoryEntry( ads.ADsPath );
        }

        /// <summary>
        /// Gives an entry made by parent.Children.Add its own binding with the parent's credentials,
        /// as an ADSI object has: Mono's new child shares the parent's LDAP connection, which the
        /// parent's Dispose closes.
        /// </summary>
        public static void DetachFromParent( DirectoryEntry child, DirectoryEntry parent ) {
            child.Username = parent.Username;
            child.Password = PasswordOf( parent );
            child.AuthenticationType = parent.AuthenticationType;
            var conn = typeof( DirectoryEntry ).GetField( "_conn", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic );
            if ( conn != null ) {
                conn.SetValue( child, null );
            }
        }

        /// <summary>
        /// The password an entry was opened with, so that the entries opened from it (parent, moved
        /// object, subschema) bind alike. DirectoryEntry.Password has no getter; Mono keeps it in
        /// the _Password field.
        /// </summary>
        internal static string PasswordOf( DirectoryEntry entry ) {
            var field = typeof( DirectoryEntry ).GetField( "_Password", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic );
            return field == null ? null : (string)field.GetValue( entry );
        }

        /// <summary>
        /// The search's results, the searcher then disposed: Mono's LDAP library's Connection.shutdown now and then throws a
        /// NullReferenceException there, racing the connection's reader thread, after the results are read.
        /// </summary>
        internal static T Search<T>( DirectorySearcher searcher, Func<DirectorySearcher, T> search ) {
            try {
                return search( searcher );
            }
            finally {
                try {
                    searcher.Dispose();
                }
                catch ( NullReferenceException ) {
                }
            }
        }

        /// <summary>Maps an LDAP failure to the COMException (HRESULT) that ADSI raises for it.</summary>
        internal static Exception ToComException( Exception e ) {
            if ( e is COMException ) {
                return e;
            }
            int? code = null;
            var prop = e.GetType().GetProperty( "ResultCode" );
            if ( prop != null ) {
                code = Convert.ToInt32( prop.GetValue( e, null ) );
            }
            else if ( e is SystemException && e.Message.IndexOf( "no such object", StringComparison.OrdinalIgnoreCase ) >= 0 ) {
                code = 32;
            }
            int hr;
            switch ( code ) {
                case 32: hr = unchecked( (int)0x80072030 ); break; // no such object
                case 49: hr = unchecked( (int)0x8007052E ); break; // logon failure
                case 50: hr = unchecked( (int)0x80070005 ); break; // access denied
                case 65: hr = unchecked( (int)0x80072014 ); break; // object class violation
                case 66: hr = unchecked( (int)0x80072015 ); break; // not allowed on non-leaf
                case 68: hr = unchecked( (int)0x80071392 ); break; // already exists
                case 81:
                case 91: hr = unchecked( (int)0x8007203A ); break; // server not operational
                case 34: hr = unchecked( (int)0x80072032 ); break; // invalid DN syntax
                default: hr = unchecked( (int)0x80004005 ); break;
            }
            return new COMException( e.Message, hr );
        }
    }

    /// <summary>The namespace object of a provider prefix: opens objects by ADsPath with credentials.</summary>
    public class AdsNamespace : IADsOpenDSObject {
        readonly string prefix;

        public AdsNamespace( string prefix ) {
            this.prefix = prefix;
        }

        /// <summary>
        /// Opens and binds the object at the path, so that a missing object or bad credentials throw
        /// here. A "&lt;GUID=...&gt;" DN is resolved to the object's own DN.
        /// </summary>
        public object OpenDSObject( string lpszDNName, string lpszUserName, string lpszPassword, int lnReserved ) {
            var path = AdsPath.Parse( lpszDNName );
            var auth = (AuthenticationTypes)lnReserved;
            if ( path.IsSchema ) {
                return AdsSchema.Open( path, lpszUserName, lpszPassword, auth );
            }
            if ( path.Dn.Length == 0 && path.Provider != "GC:" ) {
                // a path without a DN binds to the server's default naming context
                path = path.WithDn( AdsObject.DefaultNamingContext( path, lpszUserName, lpszPassword, auth ) );
            }
            if ( path.Guid.HasValue ) {
                path = path.WithDn( AdsObject.FindDnByGuid( path, path.Guid.Value, lpszUserName, lpszPassword, auth ) );
            }
            var ads = new AdsObject( new DirectoryEntry( path.LdapPath, lpszUserName, lpszPassword, auth ), path.ToString() );
            ads.EnsureBound();
            return ads;
        }
    }
}
