using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.InteropServices;
using Interop.ActiveDs;

namespace Torritix.QuickConnect.AdsiHelpers.Extensions {
    public static class DirectoryEntryExtensions {
        /// <summary>
        /// Loads the named properties into the entry's property cache. A name that the directory
        /// refuses (unknown or not readable, E_ADS_PROPERTY_NOT_FOUND / E_ADS_BAD_PARAMETER) does
        /// not stop the others: the names are then loaded one at a time and the refused ones are
        /// left out of the cache. Other errors (no such object, server down, access) are thrown.
        /// </summary>
        public static void RefreshCacheSafely( this DirectoryEntry entry, params string[] propertyNames ) {
            if ( entry == null ) {
                throw new ArgumentNullException( "entry" );
            }
            var names = ( propertyNames ?? new string[0] ).Where( n => !string.IsNullOrEmpty( n ) ).ToArray();
            if ( names.Length == 0 ) {
                return;
            }
            try {
                entry.RefreshCache( names );
            }
            catch ( COMException e ) when ( IsRefusedName( e ) && names.Length > 1 ) {
                foreach ( var name in names ) {
                    try {
                        entry.RefreshCache( new[] { name } );
                    }
                    catch ( COMException single ) when ( IsRefusedName( single ) ) {
                    }
                }
            }
        }

        /// <summary>
        /// parent.Children.Add with the new entry's objectClass and naming value ("cn" of "CN=x") put
        /// in its property cache, as the ADSI provider puts them (an LDAP provider that sends only the
        /// cached properties, as Mono's does, needs both to create the object), bound on its own so
        /// that it outlives the parent. The entry still needs CommitChanges.
        /// </summary>
        public static DirectoryEntry AddChildEntry( this DirectoryEntry parent, string rdn, string schemaClassName ) {
            var entry = parent.Children.Add( rdn, schemaClassName );
            AdsMarshal.DetachFromParent( entry, parent );
            if ( entry.Properties["objectClass"].Count == 0 && !string.IsNullOrEmpty( schemaClassName ) ) {
                entry.Properties["objectClass"].Value = schemaClassName;
            }
            int eq = rdn.IndexOf( '=' );
            if ( eq > 0 ) {
                string attribute = rdn.Substring( 0, eq ).Trim();
                if ( entry.Properties[attribute].Count == 0 ) {
                    entry.Properties[attribute].Value = AdParser.GetNameForDnS( rdn );
                }
            }
            return entry;
        }

        /// <summary>
        /// The entry's children, each bound on its own as an ADSI child object is, so that disposing
        /// one leaves the others and the parent usable (Mono's children share the parent's LDAP
        /// connection and close it on Dispose).
        /// </summary>
        public static IEnumerable<DirectoryEntry> GetChildren( this DirectoryEntry parent ) {
            foreach ( DirectoryEntry child in parent.Children ) {
                AdsMarshal.DetachFromParent( child, parent );
                yield return child;
            }
        }

        static bool IsRefusedName( COMException e ) {
            return e.ErrorCode == unchecked( (int)0x8000500D ) || e.ErrorCode == unchecked( (int)0x80005008 ) || e.ErrorCode == unchecked( (int)0x80072011 );
        }
    }
}
