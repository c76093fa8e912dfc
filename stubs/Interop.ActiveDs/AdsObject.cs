// Part of the ADSI stand-in: the object that IADs, IADsContainer and IADsDeleteOps stand for on a
// directory entry. It works on the System.DirectoryServices entry that it wraps and shares that
// entry's property cache, so Put/PutEx followed by DirectoryEntry.CommitChanges writes as ADSI does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Interop.ActiveDs {
    public class AdsObject : IADs, IADsContainer, IADsDeleteOps {
        internal const int E_ADS_PROPERTY_NOT_FOUND = unchecked( (int)0x8000500D );
        readonly string adsPath;

        public AdsObject( DirectoryEntry entry ) : this( entry, null ) {
        }

        public AdsObject( DirectoryEntry entry, string adsPath ) {
            Entry = entry;
            this.adsPath = adsPath;
        }

        public DirectoryEntry Entry { get; private set; }

        internal AdsPath Path {
            get { return AdsPath.Parse( Entry.Path ); }
        }

        /// <summary>Reads the object itself from the server; a missing object or a failed bind throws the ADSI COMException.</summary>
        public void EnsureBound() {
            SearchResult found;
            try {
                found = AdsMarshal.Search( new DirectorySearcher( Entry, "(objectClass=*)", new[] { "objectClass" }, SearchScope.Base ), s => s.FindOne() );
            }
            catch ( Exception e ) {
                throw AdsMarshal.ToComException( e );
            }
            if ( found == null ) {
                throw new COMException( "There is no such object on the server.", unchecked( (int)0x80072030 ) );
            }
        }

        public string Name {
            get {
                string dn = Path.Dn;
                return string.IsNullOrEmpty( dn ) ? string.Empty : DnParts( dn )[0];
            }
        }

        public string Class {
            get { return Entry.SchemaClassName; }
        }

        /// <summary>The path this object binds at (a GUID path comes back as the object's own DN).</summary>
        public string ADsPath {
            get { return Entry.Path; }
        }

        public string Parent {
            get {
                var path = Path;
                var parts = DnParts( path.Dn );
                return path.WithDn( string.Join( ",", parts.Skip( 1 ) ) ).LdapPath;
            }
        }

        public object Get( string bstrName ) {
            var values = ReadValues( bstrName );
            return values.Length == 1 ? values[0] : values;
        }

        public object GetEx( string bstrName ) {
            return ReadValues( bstrName );
        }

        public void Put( string bstrName, object vProp ) {
            vProp = StoredValue( bstrName, vProp );
            bstrName = StoredAttribute( bstrName );
            var values = vProp as object[];
            if ( values != null ) {
                PutEx( (int)ADS_PROPERTY_OPERATION_ENUM.ADS_PROPERTY_UPDATE, bstrName, values );
                return;
            }
            Entry.Properties[bstrName].Value = ToLdapValue( vProp );
        }

        public void PutEx( int lnControlCode, string bstrName, object vProp ) {
            vProp = vProp == null ? null : StoredValue( bstrName, vProp );
            bstrName = StoredAttribute( bstrName );
            var property = Entry.Properties[bstrName];
            var values = ToArray( vProp ).Select( ToLdapValue ).ToArray();
            switch ( (ADS_PROPERTY_OPERATION_ENUM)lnControlCode ) {
                case ADS_PROPERTY_OPERATION_ENUM.ADS_PROPERTY_CLEAR:
                    RemoveAll( property );
                    break;
                case ADS_PROPERTY_OPERATION_ENUM.ADS_PROPERTY_UPDATE:
                    RemoveAll( property );
                    property.AddRange( values );
                    break;
                case ADS_PROPERTY_OPERATION_ENUM.ADS_PROPERTY_APPEND:
                    foreach ( var v in values ) {
                        if ( Held( property, v ) == null ) {
                            property.Add( v );
                        }
                    }
                    break;
                case ADS_PROPERTY_OPERATION_ENUM.ADS_PROPERTY_DELETE:
                    foreach ( var v in values ) {
                        property.Remove( Held( property, v ) ?? v );
                    }
                    break;
                default:
                    throw new COMException( "Invalid property operation.", unchecked( (int)0x80070057 ) );
            }
        }

        /// <summary>The management service sets an account's password from its edsaPassword virtual attribute; LDAP keeps it in userPassword.</summary>
        static string StoredAttribute( string name ) {
            return string.Equals( name, "edsaPassword", StringComparison.OrdinalIgnoreCase )
                || string.Equals( name, "unicodePwd", StringComparison.OrdinalIgnoreCase ) ? "userPassword" : name;
        }

        /// <summary>
        /// A domain controller takes a new password as unicodePwd: the quoted password in UTF-16LE;
        /// LDAP keeps the password itself in userPassword.
        /// </summary>
        static object StoredValue( string name, object value ) {
            if ( !string.Equals( name, "unicodePwd", StringComparison.OrdinalIgnoreCase ) ) {
                return value;
            }
            return ToArray( value ).Select( v => v is byte[] ? (object)System.Text.Encoding.Unicode.GetString( (byte[])v ).Trim( '"' ) : v ).ToArray();
        }

        /// <summary>The value the property holds that equals v, text compared ignoring case as the directory matches it (slapd gives a DN value back as "cn=..." for "CN=...").</summary>
        static object Held( PropertyValueCollection property, object v ) {
            return property.Cast<object>().FirstOrDefault( h => h is string && v is string ? string.Equals( (string)h, (string)v, StringComparison.OrdinalIgnoreCase ) : Equals( h, v ) );
        }

        /// <summary>Removes the values one by one: Mono's Clear() does not mark the property as changed, so CommitChanges would keep them.</summary>
        static void RemoveAll( PropertyValueCollection property ) {
            foreach ( var v in property.Cast<object>().ToArray() ) {
                property.Remove( v );
            }
        }

        public void GetInfo() {
            Entry.RefreshCache();
        }

        public void SetInfo() {
            try {
                Entry.CommitChanges();
            }
            catch ( Exception e ) {
                throw AdsMarshal.ToComException( e );
            }
        }

        // IADsContainer

        /// <summary>Class names that enumeration keeps (null: all children).</summary>
        public object Filter { get; set; }

        public int Count {
            get { return Children().Count(); }
        }

        public IEnumerator GetEnumerator() {
            return Children().GetEnumerator();
        }

        IEnumerable<object> Children() {
            var classes = Filter == null ? null : new HashSet<string>( ToArray( Filter ).Select( f => f.ToString() ), StringComparer.OrdinalIgnoreCase );
            foreach ( DirectoryEntry child in Entry.Children ) {
                if ( classes == null || classes.Contains( child.SchemaClassName ) ) {
                    yield return new AdsObject( child );
                }
            }
        }

        /// <summary>Moves (or, inside the same parent, renames) the object at sourceName under this container.</summary>
        public object MoveHere( string sourceName, string newName ) {
            var source = AdsPath.Parse( sourceName );
            try {
                var entry = new DirectoryEntry( Path.WithDn( source.Dn ).LdapPath, Entry.Username, AdsMarshal.PasswordOf( Entry ), Entry.AuthenticationType );
                if ( string.IsNullOrEmpty( newName ) ) {
                    entry.MoveTo( Entry );
                }
                else {
                    entry.MoveTo( Entry, newName );
                }
                var moved = new DirectoryEntry( Path.WithDn( entry.Path.Substring( entry.Path.IndexOf( '/', 7 ) + 1 ) ).LdapPath,
                                                Entry.Username, AdsMarshal.PasswordOf( Entry ), Entry.AuthenticationType );
                return new AdsObject( moved );
            }
            catch ( Exception e ) {
                throw AdsMarshal.ToComException( e );
            }
        }

        // IADsDeleteOps

        /// <summary>Deletes the object with its whole subtree, deepest entries first.</summary>
        public void DeleteObject( int lnFlags ) {
            try {
                var path = Path;
                var dns = AdsMarshal.Search( new DirectorySearcher( Entry, "(objectClass=*)", new[] { "1.1" }, SearchScope.Subtree ),
                    s => s.FindAll().Cast<SearchResult>().Select( r => AdsPath.Parse( r.Path ).Dn ).ToList() );
                foreach ( var dn in dns.OrderByDescending( d => DnParts( d ).Count ) ) {
                    using ( var entry = new DirectoryEntry( path.WithDn( dn ).LdapPath, Entry.Username, AdsMarshal.PasswordOf( Entry ), Entry.AuthenticationType ) ) {
                        entry.DeleteTree();
                    }
                }
            }
            catch ( Exception e ) {
                throw AdsMarshal.ToComException( e );
            }
        }

        /// <summary>objectGUID where the directory keeps one (16 bytes), else the LDAP entryUUID.</summary>
        public Guid Guid {
            get {
                var raw = ReadFromServer( "objectGUID" );
                if ( raw.Length == 1 && raw[0] is byte[] && ( (byte[])raw[0] ).Length == 16 ) {
                    return new Guid( (byte[])raw[0] );
                }
                var uuid = ReadFromServer( "entryUUID" );
                if ( uuid.Length == 0 ) {
                    throw new COMException( "The object has no GUID.", E_ADS_PROPERTY_NOT_FOUND );
                }
                return new Guid( uuid[0].ToString() );
            }
        }

        /// <summary>The RootDSE's defaultNamingContext, else its first naming context.</summary>
        internal static string DefaultNamingContext( AdsPath path, string user, string password, AuthenticationTypes auth ) {
            var root = new AdsObject( new DirectoryEntry( path.WithDn( "RootDSE" ).LdapPath, user, password, auth ) );
            var context = root.ReadFromServer( "defaultNamingContext" ).Concat( root.ReadFromServer( "namingContexts" ) ).FirstOrDefault();
            if ( context == null ) {
                throw new COMException( "The server has no naming context.", unchecked( (int)0x80072030 ) );
            }
            return context.ToString();
        }

        /// <summary>The DN of the object whose entryUUID is the GUID, searched under each naming context.</summary>
        internal static string FindDnByGuid( AdsPath path, Guid guid, string user, string password, AuthenticationTypes auth ) {
            var root = new AdsObject( new DirectoryEntry( path.WithDn( "RootDSE" ).LdapPath, user, password, auth ) );
            foreach ( var context in root.ReadFromServer( "namingContexts" ) ) {
                using ( var entry = new DirectoryEntry( path.WithDn( context.ToString() ).LdapPath, user, password, auth ) ) {
                    SearchResult found;
                    try {
                        found = AdsMarshal.Search( new DirectorySearcher( entry, "(entryUUID=" + guid.ToString( "D" ) + ")", new[] { "entryUUID" }, SearchScope.Subtree ), s => s.FindOne() );
                    }
                    catch ( Exception e ) {
                        throw AdsMarshal.ToComException( e );
                    }
                    if ( found != null ) {
                        return AdsPath.Parse( found.Path ).Dn;
                    }
                }
            }
            throw new COMException( "There is no such object on the server.", unchecked( (int)0x80072030 ) );
        }

        object[] ReadValues( string name ) {
            object[] raw;
            var cached = Entry.Properties[name];
            if ( cached.Count > 0 ) {
                raw = new object[cached.Count];
                cached.CopyTo( raw, 0 );
            }
            else {
                raw = ReadFromServer( name );
            }
            if ( raw.Length == 0 ) {
                throw new COMException( "The directory property cannot be found in the cache.", E_ADS_PROPERTY_NOT_FOUND );
            }
            string syntax = AdsSchema.SyntaxOf( Path, Entry.Username, AdsMarshal.PasswordOf( Entry ), Entry.AuthenticationType, name );
            return raw.Select( v => FromLdapValue( v, syntax ) ).ToArray();
        }

        /// <summary>Reads one attribute (operational ones included) without touching the property cache.</summary>
        internal object[] ReadFromServer( string name ) {
            try {
                var found = AdsMarshal.Search( new DirectorySearcher( Entry, "(objectClass=*)", new[] { name }, SearchScope.Base ), s => s.FindOne() );
                if ( found == null || !found.Properties.Contains( name ) ) {
                    return new object[0];
                }
                var values = found.Properties[name];
                var result = new object[values.Count];
                values.CopyTo( result, 0 );
                return result;
            }
            catch ( Exception e ) {
                throw AdsMarshal.ToComException( e );
            }
        }

        /// <summary>A value as ADSI hands it out for the attribute's syntax.</summary>
        internal static object FromLdapValue( object value, string syntax ) {
            var text = value as string;
            if ( text == null ) {
                return value;
            }
            switch ( syntax ) {
                case "INTEGER8":
                    long l = long.Parse( text, CultureInfo.InvariantCulture );
                    return new LargeIntegerClass { HighPart = (int)( l >> 32 ), LowPart = (int)( l & 0xFFFFFFFF ) };
                case "Integer":
                    return int.Parse( text, CultureInfo.InvariantCulture );
                case "Boolean":
                    return string.Equals( text, "TRUE", StringComparison.OrdinalIgnoreCase );
                default:
                    return text;
            }
        }

        /// <summary>A value as the LDAP server takes it: text, with large integers and booleans in LDAP form.</summary>
        internal static object ToLdapValue( object value ) {
            var large = value as IADsLargeInteger;
            if ( large != null ) {
                long l = ( (long)large.HighPart << 32 ) | (uint)large.LowPart;
                return l.ToString( CultureInfo.InvariantCulture );
            }
            if ( value is bool ) {
                return (bool)value ? "TRUE" : "FALSE";
            }
            if ( value is IFormattable && !( value is byte[] ) ) {
                return ( (IFormattable)value ).ToString( null, CultureInfo.InvariantCulture );
            }
            // Mono's LDAP client writes only text values: an octet string that is UTF-8 text (a
            // userPassword) goes as that text, which puts the same bytes on the wire.
            var bytes = value as byte[];
            if ( bytes != null ) {
                try {
                    return new System.Text.UTF8Encoding( false, true ).GetString( bytes );
                }
                catch ( ArgumentException ) {
                    throw new NotSupportedException( "Mono's System.DirectoryServices can't write binary values." );
                }
            }
            return value;
        }

        static object[] ToArray( object value ) {
            if ( value == null ) {
                return new object[0];
            }
            if ( value is string || value is byte[] ) {
                return new[] { value };
            }
            var list = value as IEnumerable;
            return list != null ? list.Cast<object>().ToArray() : new[] { value };
        }

        /// <summary>The RDNs of a DN, split at unescaped commas.</summary>
        internal static List<string> DnParts( string dn ) {
            var parts = new List<string>();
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
            if ( start < dn.Length ) {
                parts.Add( dn.Substring( start ).Trim() );
            }
            return parts;
        }
    }
}
