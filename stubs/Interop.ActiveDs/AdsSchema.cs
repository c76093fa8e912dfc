// Part of the ADSI stand-in: the schema container ("LDAP://server/schema") and its class and
// attribute objects (IADsClass, IADsProperty), read from the LDAP server's subschema entry
// (RFC 4512 objectClasses / attributeTypes descriptions).
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Interop.ActiveDs {
    public static class AdsSchema {
        static readonly Dictionary<string, SchemaData> cache = new Dictionary<string, SchemaData>( StringComparer.OrdinalIgnoreCase );

        /// <summary>Naming attributes, in the order of preference in which a class's attributes are searched for its RDN attribute.</summary>
        static readonly string[] namingAttributes = { "cn", "ou", "dc", "o", "c", "l", "uid" };

        internal static object Open( AdsPath path, string user, string password, AuthenticationTypes auth ) {
            var data = Load( path, user, password, auth );
            string name = path.SchemaName;
            if ( name == null ) {
                return new AdsSchemaContainer( path, data );
            }
            Description d;
            if ( data.Classes.TryGetValue( name, out d ) ) {
                return new AdsSchemaClass( path, data, d );
            }
            if ( data.Attributes.TryGetValue( name, out d ) ) {
                return new AdsSchemaProperty( path, data, d );
            }
            throw new COMException( "There is no such object on the server.", unchecked( (int)0x80072030 ) );
        }

        /// <summary>The ADSI syntax name of an attribute, or null when the schema doesn't know it.</summary>
        internal static string SyntaxOf( AdsPath path, string user, string password, AuthenticationTypes auth, string attribute ) {
            var data = Load( path, user, password, auth );
            Description d;
            return data.Attributes.TryGetValue( attribute, out d ) ? data.SyntaxOf( d ) : null;
        }

        /// <summary>Drops what was read, so the next call reads the subschema again.</summary>
        public static void Reset() {
            lock ( cache ) {
                cache.Clear();
            }
        }

        static SchemaData Load( AdsPath path, string user, string password, AuthenticationTypes auth ) {
            string key = path.Server;
            lock ( cache ) {
                SchemaData data;
                if ( cache.TryGetValue( key, out data ) ) {
                    return data;
                }
                try {
                    var root = new AdsObject( new DirectoryEntry( path.WithDn( "RootDSE" ).LdapPath, user, password, auth ) );
                    var subschema = root.ReadFromServer( "subschemaSubentry" ).FirstOrDefault() as string ?? "cn=Subschema";
                    using ( var entry = new DirectoryEntry( path.WithDn( subschema ).LdapPath, user, password, auth ) ) {
                        var found = AdsMarshal.Search( new DirectorySearcher( entry, "(objectClass=subschema)", new[] { "objectClasses", "attributeTypes" }, SearchScope.Base ), s => s.FindOne() );
                        data = new SchemaData();
                        foreach ( var text in found.Properties["objectClasses"].Cast<object>() ) {
                            data.Add( data.Classes, Description.Parse( text.ToString() ) );
                        }
                        foreach ( var text in found.Properties["attributeTypes"].Cast<object>() ) {
                            data.Add( data.Attributes, Description.Parse( text.ToString() ) );
                        }
                    }
                }
                catch ( COMException ) {
                    throw;
                }
                catch ( Exception e ) {
                    throw AdsMarshal.ToComException( e );
                }
                cache[key] = data;
                return data;
            }
        }

        internal sealed class SchemaData {
            public readonly Dictionary<string, Description> Classes = new Dictionary<string, Description>( StringComparer.OrdinalIgnoreCase );
            public readonly Dictionary<string, Description> Attributes = new Dictionary<string, Description>( StringComparer.OrdinalIgnoreCase );
            public readonly List<Description> ClassList = new List<Description>();
            public readonly List<Description> AttributeList = new List<Description>();

            public void Add( Dictionary<string, Description> map, Description d ) {
                ( map == Classes ? ClassList : AttributeList ).Add( d );
                foreach ( var name in d.Names ) {
                    map[name] = d;
                }
                map[d.Oid] = d;
            }

            /// <summary>
            /// Attributes of a class and of all its superclasses (MUST or MAY), with those of the
            /// auxiliary class adObject: in AD every class has from top the attributes that every
            /// object holds (objectGUID, distinguishedName, objectCategory...), which the stand-in
            /// schema keeps in adObject (slapd's top can't take them).
            /// </summary>
            public List<string> Collect( Description d, string keyword ) {
                var result = new List<string>();
                var seen = new HashSet<string>( StringComparer.OrdinalIgnoreCase );
                var pending = new Queue<Description>();
                pending.Enqueue( d );
                Description universal;
                if ( Classes.TryGetValue( "adObject", out universal ) ) {
                    pending.Enqueue( universal );
                }
                while ( pending.Count > 0 ) {
                    var c = pending.Dequeue();
                    if ( !seen.Add( c.Oid ) ) {
                        continue;
                    }
                    foreach ( var a in c.Values( keyword ) ) {
                        string name = Attributes.ContainsKey( a ) ? Attributes[a].Name : a;
                        if ( !result.Contains( name, StringComparer.OrdinalIgnoreCase ) ) {
                            result.Add( name );
                        }
                    }
                    foreach ( var sup in c.Values( "SUP" ) ) {
                        Description s;
                        if ( Classes.TryGetValue( sup, out s ) ) {
                            pending.Enqueue( s );
                        }
                    }
                }
                return result;
            }

            /// <summary>X-ADS-SYNTAX where the schema gives it, else the ADSI name of the LDAP syntax, inherited through SUP.</summary>
            public string SyntaxOf( Description d ) {
                for ( int depth = 0; d != null && depth < 16; depth++ ) {
                    var ads = d.Values( "X-ADS-SYNTAX" ).FirstOrDefault();
                    if ( ads != null ) {
                        return ads;
                    }
                    var oid = d.Values( "SYNTAX" ).FirstOrDefault();
                    if ( oid != null ) {
                        int brace = oid.IndexOf( '{' );
                        return SyntaxName( brace < 0 ? oid : oid.Substring( 0, brace ) );
                    }
                    var sup = d.Values( "SUP" ).FirstOrDefault();
                    Description s = null;
                    if ( sup == null || !Attributes.TryGetValue( sup, out s ) ) {
                        break;
                    }
                    d = s;
                }
                return "DirectoryString";
            }

            static string SyntaxName( string oid ) {
                switch ( oid ) {
                    case "1.3.6.1.4.1.1466.115.121.1.12": return "DN";
                    case "1.3.6.1.4.1.1466.115.121.1.27": return "Integer";
                    case "1.3.6.1.4.1.1466.115.121.1.7": return "Boolean";
                    case "1.3.6.1.4.1.1466.115.121.1.5":
                    case "1.3.6.1.4.1.1466.115.121.1.28":
                    case "1.3.6.1.4.1.1466.115.121.1.40": return "OctetString";
                    case "1.3.6.1.4.1.1466.115.121.1.24": return "GeneralizedTime";
                    case "1.3.6.1.4.1.1466.115.121.1.53": return "UTCTime";
                    case "1.3.6.1.4.1.1466.115.121.1.38": return "OID";
                    case "1.3.6.1.4.1.1466.115.121.1.26": return "CaseIgnoreString";
                    case "1.3.6.1.4.1.1466.115.121.1.44": return "PrintableString";
                    case "1.3.6.1.4.1.1466.115.121.1.36": return "NumericString";
                    default: return "DirectoryString";
                }
            }

            public string NamingAttribute( Description d ) {
                var must = Collect( d, "MUST" );
                var may = Collect( d, "MAY" );
                return namingAttributes.FirstOrDefault( n => must.Contains( n, StringComparer.OrdinalIgnoreCase ) )
                       ?? namingAttributes.FirstOrDefault( n => may.Contains( n, StringComparer.OrdinalIgnoreCase ) );
            }
        }

        /// <summary>One RFC 4512 description: "( oid KEYWORD value KEYWORD ( v1 $ v2 ) FLAG ... )".</summary>
        internal sealed class Description {
            readonly Dictionary<string, List<string>> fields = new Dictionary<string, List<string>>( StringComparer.OrdinalIgnoreCase );
            public string Oid { get; private set; }

            public IList<string> Names {
                get { return Values( "NAME" ); }
            }

            public string Name {
                get { return Names.FirstOrDefault() ?? Oid; }
            }

            public IList<string> Values( string keyword ) {
                List<string> v;
                return fields.TryGetValue( keyword, out v ) ? (IList<string>)v : new string[0];
            }

            public bool Has( string keyword ) {
                return fields.ContainsKey( keyword );
            }

            public static Description Parse( string text ) {
                var tokens = Tokenize( text );
                var d = new Description();
                int i = 0;
                if ( i < tokens.Count && tokens[i] == "(" ) {
                    i++;
                }
                if ( i < tokens.Count ) {
                    d.Oid = tokens[i++];
                }
                while ( i < tokens.Count && tokens[i] != ")" ) {
                    string keyword = tokens[i++];
                    var values = new List<string>();
                    if ( i < tokens.Count && tokens[i] == "(" ) {
                        for ( i++; i < tokens.Count && tokens[i] != ")"; i++ ) {
                            if ( tokens[i] != "$" ) {
                                values.Add( Unquote( tokens[i] ) );
                            }
                        }
                        i++;
                    }
                    else if ( i < tokens.Count && tokens[i] != ")" && !IsKeyword( tokens[i] ) ) {
                        values.Add( Unquote( tokens[i++] ) );
                    }
                    d.fields[keyword] = values;
                }
                return d;
            }

            static bool IsKeyword( string token ) {
                return token.Length > 0 && token[0] != '\'' && token.All( ch => char.IsUpper( ch ) || ch == '-' || ch == '_' ) && token.Any( char.IsLetter );
            }

            static string Unquote( string token ) {
                return token.Length >= 2 && token[0] == '\'' && token[token.Length - 1] == '\'' ? token.Substring( 1, token.Length - 2 ) : token;
            }

            static List<string> Tokenize( string text ) {
                var tokens = new List<string>();
                int i = 0;
                while ( i < text.Length ) {
                    char ch = text[i];
                    if ( char.IsWhiteSpace( ch ) ) {
                        i++;
                    }
                    else if ( ch == '(' || ch == ')' || ch == '$' ) {
                        tokens.Add( ch.ToString() );
                        i++;
                    }
                    else if ( ch == '\'' ) {
                        int end = text.IndexOf( '\'', i + 1 );
                        if ( end < 0 ) {
                            end = text.Length - 1;
                        }
                        tokens.Add( text.Substring( i, end - i + 1 ) );
                        i = end + 1;
                    }
                    else {
                        var sb = new StringBuilder();
                        while ( i < text.Length && !char.IsWhiteSpace( text[i] ) && text[i] != '(' && text[i] != ')' && text[i] != '$' ) {
                            sb.Append( text[i++] );
                        }
                        tokens.Add( sb.ToString() );
                    }
                }
                return tokens;
            }
        }
    }

    /// <summary>Common part of the schema objects: name, path and a Get over their own schema fields.</summary>
    public abstract class AdsSchemaObject : IADs {
        internal readonly AdsPath path;
        internal readonly AdsSchema.SchemaData data;

        internal AdsSchemaObject( AdsPath path, AdsSchema.SchemaData data ) {
            this.path = path;
            this.data = data;
        }

        public abstract string Name { get; }
        public abstract string Class { get; }

        public string ADsPath {
            get { return path.WithDn( Name == "Schema" ? "schema" : "schema/" + Name ).ToString(); }
        }

        public string Parent {
            get { return path.WithDn( "schema" ).ToString(); }
        }

        public object Get( string bstrName ) {
            var p = GetType().GetProperty( bstrName );
            if ( p == null || p.DeclaringType == typeof( AdsSchemaObject ) ) {
                throw new COMException( "The directory property cannot be found in the cache.", AdsObject.E_ADS_PROPERTY_NOT_FOUND );
            }
            return p.GetValue( this, null );
        }

        public object GetEx( string bstrName ) {
            var v = Get( bstrName );
            return v as object[] ?? new[] { v };
        }

        public void Put( string bstrName, object vProp ) {
            throw new COMException( "The schema is read-only here.", unchecked( (int)0x80070005 ) );
        }

        public void PutEx( int lnControlCode, string bstrName, object vProp ) {
            Put( bstrName, vProp );
        }

        public void GetInfo() {
        }

        public void SetInfo() {
            Put( null, null );
        }
    }

    /// <summary>"LDAP://server/schema": enumerates the classes ("class") and attributes ("property") that Filter names, all when Filter is null.</summary>
    public class AdsSchemaContainer : AdsSchemaObject, IADsContainer {
        internal AdsSchemaContainer( AdsPath path, AdsSchema.SchemaData data ) : base( path, data ) {
        }

        public override string Name {
            get { return "Schema"; }
        }

        public override string Class {
            get { return "Schema"; }
        }

        public object Filter { get; set; }

        public int Count {
            get { return Items().Count(); }
        }

        public IEnumerator GetEnumerator() {
            return Items().GetEnumerator();
        }

        IEnumerable<object> Items() {
            var kinds = Filter == null ? null : new HashSet<string>( ( Filter as IEnumerable ?? new[] { Filter } ).Cast<object>().Select( f => f.ToString() ), StringComparer.OrdinalIgnoreCase );
            if ( kinds == null || kinds.Contains( "class" ) ) {
                foreach ( var d in data.ClassList ) {
                    yield return new AdsSchemaClass( path, data, d );
                }
            }
            if ( kinds == null || kinds.Contains( "property" ) ) {
                foreach ( var d in data.AttributeList ) {
                    yield return new AdsSchemaProperty( path, data, d );
                }
            }
        }

        public object MoveHere( string sourceName, string newName ) {
            throw new COMException( "The schema is read-only here.", unchecked( (int)0x80070005 ) );
        }
    }

    public class AdsSchemaClass : AdsSchemaObject, IADsClass {
        readonly AdsSchema.Description d;

        internal AdsSchemaClass( AdsPath path, AdsSchema.SchemaData data, AdsSchema.Description d ) : base( path, data ) {
            this.d = d;
        }

        public override string Name {
            get { return d.Name; }
        }

        public override string Class {
            get { return "Class"; }
        }

        public bool Abstract {
            get { return d.Has( "ABSTRACT" ); }
        }

        public bool Auxiliary {
            get { return d.Has( "AUXILIARY" ); }
        }

        public object MandatoryProperties {
            get { return data.Collect( d, "MUST" ).Cast<object>().ToArray(); }
        }

        public object OptionalProperties {
            get { return data.Collect( d, "MAY" ).Cast<object>().ToArray(); }
        }

        /// <summary>The class's RDN attribute: the first of cn, ou, dc, o, c, l, uid that it must have, else that it may have.</summary>
        public object NamingProperties {
            get {
                var naming = data.NamingAttribute( d );
                return naming == null ? new object[0] : new object[] { naming };
            }
        }
    }

    public class AdsSchemaProperty : AdsSchemaObject, IADsProperty {
        readonly AdsSchema.Description d;

        internal AdsSchemaProperty( AdsPath path, AdsSchema.SchemaData data, AdsSchema.Description d ) : base( path, data ) {
            this.d = d;
        }

        public override string Name {
            get { return d.Name; }
        }

        public override string Class {
            get { return "Property"; }
        }

        public bool MultiValued {
            get { return !d.Has( "SINGLE-VALUE" ); }
        }

        public string Syntax {
            get { return data.SyntaxOf( d ); }
        }
    }
}
