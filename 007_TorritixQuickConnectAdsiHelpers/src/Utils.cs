using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using Interop.ActiveDs;
using Torritix.QuickConnect.AdsiHelpers.Extensions;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.AdsiHelpers {
    /// <summary>
    /// Helpers shared by the directory connectors: container ids, system entries built from
    /// directory objects, RootDSE reads and ADSI value shapes.
    /// </summary>
    public static class Utils {
        const char IdSeparator = ';';

        /// <summary>
        /// The id of a container: its GUID and a DN packed as "guid;dn". The GUID binds the container
        /// wherever it has moved; the DN only picks the binding (naming context) to bind through.
        /// </summary>
        public static string MakeRootContainerEntryId( Guid guid, string dn ) {
            return guid.ToString( "D" ) + IdSeparator + ( dn ?? string.Empty );
        }

        /// <summary>
        /// The id of a container below a root: its GUID and the DN of the naming context that holds
        /// it (nearestNamingContext(dn)); an empty DN when no naming context holds it.
        /// </summary>
        public static string MakeContainerEntryId( Guid guid, string dn, Func<string, ContainerEntry> nearestNamingContext ) {
            var namingContext = nearestNamingContext == null || string.IsNullOrEmpty( dn ) ? null : nearestNamingContext( dn );
            return MakeRootContainerEntryId( guid, namingContext == null ? string.Empty : namingContext.Path );
        }

        public static string GetDnFromContainerEntryId( string id ) {
            int i = string.IsNullOrEmpty( id ) ? -1 : id.IndexOf( IdSeparator );
            return i < 0 ? string.Empty : id.Substring( i + 1 );
        }

        /// <summary>The GUID of a container id (a bare GUID is taken as well).</summary>
        public static Guid GetGuidFromContainerEntryId( string id ) {
            if ( string.IsNullOrEmpty( id ) ) {
                throw new ArgumentNullException( "id" );
            }
            int i = id.IndexOf( IdSeparator );
            return new Guid( i < 0 ? id : id.Substring( 0, i ) );
        }

        /// <summary>
        /// A string list from an ADSI value that is either one string or an array of them (as
        /// IADsClass.NamingProperties and the like return); empty for null.
        /// </summary>
        public static IList<string> ConvertFromStringArrayOrSingleStringToIList( object value ) {
            if ( value == null ) {
                return new List<string>();
            }
            var single = value as string;
            if ( single != null ) {
                return new List<string> { single };
            }
            var many = value as IEnumerable;
            if ( many != null ) {
                return many.Cast<object>().Where( v => v != null ).Select( v => v.ToString() ).ToList();
            }
            return new List<string> { value.ToString() };
        }

        /// <summary>A RootDSE attribute as ADSI hands it out (a large integer as IADsLargeInteger), null when the RootDSE has none.</summary>
        public static object GetRootDseProperty( BindingInfo bindingInfo, string propertyName ) {
            using ( var rootDse = AdsiUtility.CreateDirectoryEntry( bindingInfo, "RootDSE" ) ) {
                try {
                    return AdsiUtility.GetPropertyValue( rootDse, propertyName, true );
                }
                catch ( COMException e ) when ( e.ErrorCode == unchecked( (int)0x8000500D ) ) {
                    return null;
                }
            }
        }

        /// <summary>The DN of the domain (default naming context) that the binding's server serves.</summary>
        public static string GetDomainDn( BindingInfo bindingInfo ) {
            return GetRootDseProperty( bindingInfo, "defaultNamingContext" ) as string
                   ?? ConvertFromStringArrayOrSingleStringToIList( GetRootDseProperty( bindingInfo, "namingContexts" ) ).FirstOrDefault();
        }

        public static string GetConfigurationNamingContext( BindingInfo bindingInfo ) {
            return GetRootDseProperty( bindingInfo, "configurationNamingContext" ) as string;
        }

        /// <summary>
        /// Creates the containers of a path below parentDn that don't exist yet, top down: each
        /// level is named by its class's naming attribute (namingAttributeForObjectType). Returns the
        /// DN of the last level.
        /// </summary>
        public static string CreatePath( BindingInfo bindingInfo, string parentDn, IList<PathDescriptionEntry> path, Func<string, string> namingAttributeForObjectType ) {
            string dn = parentDn;
            foreach ( var level in path ) {
                string namingAttribute = namingAttributeForObjectType( level.ObjectType ) ?? "cn";
                string rdn = AdParser.BuildRdnS( namingAttribute, level.Name );
                string childDn = AdParser.BuildDnS( rdn, dn );
                if ( !AdsiUtility.DirectoryEntryExists( bindingInfo, childDn ) ) {
                    using ( var parent = AdsiUtility.CreateDirectoryEntry( bindingInfo, dn ) )
                    using ( var child = parent.AddChildEntry( rdn, level.ObjectType ) ) {
                        child.CommitChanges();
                    }
                }
                dn = childDn;
            }
            return dn;
        }

        /// <summary>
        /// Makes the extended right granted (Allow) or refused (Deny) to the identity in the security
        /// descriptor: rules of the other type for that right and identity are removed, and a rule of
        /// the wanted type is added when none is there. Returns false when the descriptor already
        /// said so and nothing changed.
        /// </summary>
        public static bool SetExtendedRightToSecurityDescriptor( ActiveDirectorySecurity security, IdentityReference identity, Guid extendedRight, AccessControlType type ) {
            var rules = security.GetAccessRules( true, false, typeof( SecurityIdentifier ) ).OfType<ActiveDirectoryAccessRule>()
                                .Where( r => r.ObjectType == extendedRight
                                             && ( r.ActiveDirectoryRights & ActiveDirectoryRights.ExtendedRight ) != 0
                                             && r.IdentityReference.Equals( identity.Translate( typeof( SecurityIdentifier ) ) ) )
                                .ToList();
            var others = rules.Where( r => r.AccessControlType != type ).ToList();
            bool present = rules.Any( r => r.AccessControlType == type );
            foreach ( var rule in others ) {
                security.RemoveAccessRuleSpecific( rule );
            }
            if ( !present ) {
                security.AddAccessRule( new ExtendedRightAccessRule( identity, type, extendedRight ) );
            }
            return others.Count > 0 || !present;
        }

        /// <summary>
        /// A system entry from a search result: the requested attributes that the result holds
        /// (all of them when none are requested), typed by their values.
        /// </summary>
        public static SystemEntry MakeSystemEntryForSearchResult( string objectType, string dn, SearchResult searchResult, QcAttributeNameCollection attributesToLoad ) {
            var entry = NewSystemEntry( objectType, dn );
            var names = attributesToLoad != null && attributesToLoad.Count > 0 ? attributesToLoad : searchResult.Properties.PropertyNames.Cast<string>();
            foreach ( var name in names ) {
                var values = searchResult.Properties[name];
                if ( values != null && values.Count > 0 ) {
                    AddAttribute( entry, name, values.Cast<object>().ToList() );
                }
                else {
                    AddIdentityAttribute( entry, name, () => {
                        var guid = searchResult.GetObjectGuid();
                        if ( guid != Guid.Empty ) {
                            return guid;
                        }
                        using ( var directoryEntry = searchResult.GetDirectoryEntry() ) {
                            return directoryEntry.GetGuid();
                        }
                    } );
                }
            }
            return entry;
        }

        /// <summary>
        /// A system entry from a directory entry: the requested attributes (loaded into its cache
        /// first), typed by their values; with none requested, the attributes already in the cache.
        /// </summary>
        public static SystemEntry MakeSystemEntryForDirectoryEntry( string objectType, string dn, DirectoryEntry directoryEntry, QcAttributeNameCollection attributesToLoad ) {
            var entry = NewSystemEntry( objectType, dn );
            IEnumerable<string> names;
            if ( attributesToLoad != null && attributesToLoad.Count > 0 ) {
                directoryEntry.RefreshCacheSafely( attributesToLoad.ToArray() );
                names = attributesToLoad;
            }
            else {
                names = directoryEntry.Properties.PropertyNames.Cast<string>().ToList();
            }
            foreach ( var name in names ) {
                var values = directoryEntry.Properties[name];
                if ( values != null && values.Count > 0 ) {
                    AddAttribute( entry, name, values.Cast<object>().ToList() );
                }
                else {
                    AddIdentityAttribute( entry, name, directoryEntry.GetGuid );
                }
            }
            return entry;
        }

        /// <summary>
        /// objectGUID and distinguishedName, which every object of an AD domain holds, where the
        /// directory keeps them under other names (an LDAP server's operational entryUUID and
        /// entryDN): the object's GUID (AdsMarshal) and the entry's DN.
        /// </summary>
        static void AddIdentityAttribute( SystemEntry entry, string name, Func<Guid> guid ) {
            if ( string.Equals( name, AdsiUtility.LdapNamesOfWellKnownAdAttributes.objectGuid, StringComparison.OrdinalIgnoreCase ) ) {
                AddAttribute( entry, name, new List<object> { guid() } );
            }
            else if ( string.Equals( name, AdsiUtility.LdapNamesOfWellKnownAdAttributes.distinguishedName, StringComparison.OrdinalIgnoreCase ) && !string.IsNullOrEmpty( entry.Path ) ) {
                AddAttribute( entry, name, new List<object> { entry.Path } );
            }
        }

        static SystemEntry NewSystemEntry( string objectType, string dn ) {
            return new SystemEntry {
                ObjectType = objectType,
                Path = dn,
                Name = string.IsNullOrEmpty( dn ) ? string.Empty : AdParser.GetNameForDnS( dn ),
                ParentPath = string.IsNullOrEmpty( dn ) ? string.Empty : AdParser.GetParentDnForDnS( dn )
            };
        }

        /// <summary>
        /// Adds the values as one attribute, typed by the values' kind: bool, int, long (and ADSI
        /// large integers), DateTime, byte[] (and GUIDs as their bytes); anything else as text.
        /// Values of mixed kinds are kept as text.
        /// </summary>
        static void AddAttribute( SystemEntry entry, string name, IList<object> values ) {
            values = values.Select( v => v is IADsLargeInteger ? AdsiUtility.ConvertIADsLargeIntegerToLong( (IADsLargeInteger)v ) : v is Guid ? ( (Guid)v ).ToByteArray() : v ).ToList();
            var kind = values[0].GetType();
            if ( values.Any( v => v.GetType() != kind ) ) {
                kind = typeof( string );
            }
            QcAttributeType type;
            if ( kind == typeof( bool ) ) {
                type = QcAttributeType.Boolean;
            }
            else if ( kind == typeof( int ) ) {
                type = QcAttributeType.Integer;
            }
            else if ( kind == typeof( long ) ) {
                type = QcAttributeType.LargeInteger;
            }
            else if ( kind == typeof( DateTime ) ) {
                type = QcAttributeType.DateTime;
            }
            else if ( kind == typeof( byte[] ) ) {
                type = QcAttributeType.Binary;
            }
            else {
                type = QcAttributeType.String;
                values = values.Select( v => Convert.ToString( v, CultureInfo.InvariantCulture ) ).Cast<object>().ToList();
            }
            entry.Attributes.Add( new QcAttribute( name, type, values.ToArray() ) );
        }
    }
}
