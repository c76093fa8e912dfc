/*
 * Wraps ADSI COM interfaces and System.DirectoryServices for binding to directory objects, reading
 * and writing attributes, searching, and translating between DNs, SIDs, GUIDs and printable names.
 * Most helpers take a BindingInfo (provider prefix, server name, credentials and option flags) and
 * pass it to CreateDirectoryEntry to get a DirectoryEntry. Attribute reads and writes then reach
 * the underlying IADs interface through GetNativeObject and call Get, GetEx, Put or PutEx on its
 * property cache. SID and GUID lookups use a separate lookup COM object that is initialized with
 * the server path and the same credentials. COM objects created inside a helper are released in
 * finally blocks, and internal DirectoryEntry objects are disposed with using; entries returned to
 * callers are left for the caller to dispose.
 */
using System;
using System.Collections;
using System.DirectoryServices;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Interop.ActiveDs;
using Interop.ArsAdsi;

using Torritix.QuickConnect.AdsiHelpers.Extensions;

namespace Torritix.QuickConnect.AdsiHelpers {
    /// <summary>
    /// Stateless collection of static helpers; the nested classes only hold string constants so
    /// callers avoid misspelling LDAP attribute and class names.
    /// </summary>
    public class AdsiUtility {

        /// <summary>
        /// LDAP display names used as keys for property reads, RefreshCacheSafely calls and
        /// searches; note that the name constant maps to the same value as cn.
        /// </summary>
        [SuppressMessage( "Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "There are lots of low-level utility functions in this class." )]
        public static class LdapNamesOfWellKnownAdAttributes {
            public const string attributeDisplayNames = "attributeDisplayNames";
            public const string attributeId = "attributeID";
            public const string attributeSyntax = "attributeSyntax";
            public const string classDisplayName = "classDisplayName";
            public const string classSchema = "classSchema";
            public const string cn = "cn";
            public const string configurationNamingContext = "configurationNamingContext";
            public const string description = "description";
            public const string distinguishedName = "distinguishedName";
            public const string displayName = "displayName";
            public const string edsaAccountIsDisabled = "edsaAccountIsDisabled";
            public const string edsaActiveImportPage = "edsaActiveImportPage";
            public const string edsaAPOGUID = "edsaAPOGUID";
            public const string edsaAppContextMenu = "edsaAppContextMenu";
            public const string edsaApplicationDomain = "edsaApplicationDomain";
            public const string edsaAttributeFlags = "edsaAttributeFlags";
            public const string edsaControlledObjectGuid = "edsaControlledObjectGUID";
            public const string edsaClassSchemas = "edsaClassSchemas";
            public const string edsaDisableSchedule = "edsaDisableSchedule";
            public const string edsaExtensionAttribute1 = "edsaExtensionAttribute1";
            public const string edsaExtensionAttribute2 = "edsaExtensionAttribute2";
            public const string edsaLastRunTime = "edsaLastRunTime";
            public const string edsaLinkFlags = "edsaLinkFlags";
            public const string edsaLinkDisabled = "edsaLinkDisabled";
            public const string edsaMember = "edsaMember";
            public const string edsaMemberOf = "edsaMemberOf";
            public const string edsaModule = "edsaModule";
            public const string edsaParameters = "edsaParameters";
            public const string edsaPassword = "edsaPassword";
            public const string edsaPasswordNeverExpires = "edsaPasswordNeverExpires";
            public const string edsaPolicyDisabled = "edsaPolicyDisabled";
            public const string edsaRefreshProviderSchemaNow = "edsaRefreshProviderSchemaNow";
            public const string edsaRequestType = "edsaRequestType";
            public const string edsaRequestStatus = "edsaRequestStatus";
            public const string edsaRequestTaskGUID = "edsaRequestTaskGUID";
            public const string edsaRuleDefinition = "edsaRuleDefinition";
            public const string edsaSavedDnsName = "edsaSavedDnsName";
            public const string edsaScriptLanguage = "edsaScriptLanguage";
            public const string edsaScriptText = "edsaScriptText";
            public const string edsaScriptType = "edsaScriptType";
            public const string edsaSecObjectGUID = "edsaSecObjectGUID";
            public const string edsaShowInRawViewOnly = "edsaShowInRawViewOnly";
            public const string edsaTargetObjectDN = "edsaTargetObjectDN";
            public const string edsaTargetObjectGuid = "edsaTargetObjectGuid";
            public const string edsaTaskState = "edsaTaskState";
            public const string edsaTaskType = "edsaTaskType";
            public const string edsaUserCannotChangePassword = "edsaUserCannotChangePassword";
            public const string edsaVersionProductVersion = "edsaVersionProductVersion";
            public const string edsaXMLRequest = "edsaXMLRequest";
            public const string edsaXMLSchedule = "edsaXMLSchedule";
            public const string edsvaAPODN = "edsvaAPODN";
            public const string edsvaControllingApplication = "edsvaControllingApplication";
            public const string edsvaControlledObject = "edsvaControlledObject";
            public const string edsvaDeleteAppRequests = "edsvaDeleteAppRequests";
            public const string edsvaDomainStatus = "edsvaDomainStatus";
            public const string edsvaExecuteNow = "edsvaExecuteNow";
            public const string edsvaGeneratePassword = "edsvaGeneratePassword";
            public const string edsvaInitiateDeprovisioning = "edsvaInitiateDeprovisioning";
            public const string edsvaIsReadyToExecute = "edsvaIsReadyToExecute";
            public const string edsvaIsReadyToTerminate = "edsvaIsReadyToTerminate";
            public const string edsvaNextRunTime = "edsvaNextRunTime";
            public const string edsvaPolicyObjectsEffective = "edsvaPolicyObjectsEffective";
            public const string edsvaParentCanonicalName = "edsvaParentCanonicalName";
            public const string edsvaQC3GetCsvContents = "edsvaQC3GetCsvContents";
            public const string edsvaQC3ServerSideBrowse = "edsvaQC3ServerSideBrowse";
            public const string edsvaRuntimeParameters = "edsvaRuntimeParameters";
            public const string edsvaRuleIsDisabled = "edsvaRuleIsDisabled";
            public const string edsvaServerNameToExecute = "edsvaServerNameToExecute";
            public const string edsvaTaskStateString = "edsvaTaskStateString";
            public const string edsvaUpdate = "edsvaUpdate";
            public const string isSingleValued = "isSingleValued";
            public const string lDAPDisplayName = "lDAPDisplayName";
            public const string member = "member";
            public const string memberOf = "memberOf";
            public const string name = "cn";
            public const string namingContexts = "namingContexts";
            public const string objectGuid = "objectGUID";
            public const string objectClass = "objectClass";
            public const string objectClassCategory = "objectClassCategory";
            public const string objectSid = "objectSid";
            public const string oMSyntax = "oMSyntax";
            public const string primaryGroupId = "primaryGroupID";
            public const string pwdLastSet = "pwdLastSet";
            public const string samAccountName = "sAMAccountName";
            public const string schemaNamingContext = "schemaNamingContext";
            public const string schemaIDGUID = "schemaIDGUID";
            public const string sidHistory = "sIDHistory";
            public const string subClassOf = "subClassOf";
            public const string tokenGroups = "tokenGroups";
            public const string userPrincipalName = "userPrincipalName";
        }

        /// <summary>
        /// objectClass values; GetManagedDomainDNs and GetAdsPathOfFirstManagedDomain compare
        /// SchemaClassName against domainDns ignoring case.
        /// </summary>
        public static class WellKnownObjectClasses {
            public const string domainDns = "domainDns";
            public const string edsApplication = "edsApplication";
            public const string edsApprovalRule = "edsApprovalRule";
            public const string edsDomainCacheConfig = "edsDomainCacheConfig";
            public const string edsManagedUnit = "edsManagedUnit";
            public const string edsManagedUnitsContainer = "edsManagedUnitsContainer";
            public const string edsApprovalRuleContainer = "edsApprovalRuleContainer";
            public const string edsPolicyObject = "edsPolicyObject";
            public const string edsPolicyObjectLink = "edsPolicyObjectLink";
            public const string edsPolicyObjectsContainer = "edsPolicyObjectsContainer";
            public const string edsScheduledTask = "edsScheduledTask";
            public const string edsScheduledTasksContainer = "edsScheduledTasksContainer";
            public const string edsScriptModule = "edsScriptModule";
            public const string edsScriptModuleContainer = "edsScriptModuleContainer";
            public const string edsVirtualAttribute = "edsVirtualAttribute";
            public const string group = "group";
            public const string organizationalUnit = "organizationalUnit";
            public const string user = "user";
        }

        /// <summary>
        /// Wraps an already bound IADs object through AdsMarshal.ToDirectoryEntry, then sets Path,
        /// authentication flags and credentials so later rebinding by the DirectoryEntry uses the
        /// same identity; RenameDirectoryEntry relies on this after MoveHere returns the renamed
        /// object.
        /// </summary>
        public static DirectoryEntry CreateDirectoryEntry( IADs iads, string adsPath, string userName, string password, AuthenticationTypes authenticationTypes ) {
            var entry = AdsMarshal.ToDirectoryEntry( iads );
            entry.Path = adsPath;
            entry.AuthenticationType = authenticationTypes;
            entry.Username = userName;
            entry.Password = password;
            return entry;
        }

        /// <summary>
        /// Opens the object once through IADsOpenDSObject.OpenDSObject with the caller's
        /// credentials and combined flags, so a bad DN or bad credentials fail here as a
        /// COMException rather than later. It then builds a fresh DirectoryEntry from the ADsPath
        /// the provider reports, casting the same int flags to AuthenticationTypes. Both COM
        /// objects are released in finally, after ADsPath has already been read, so the returned
        /// entry holds no reference to them and rebinds on its own.
        /// </summary>
        public static DirectoryEntry CreateDirectoryEntry( BindingInfo bindingInfo, string dn, int additionalBindingFlags ) {
            // Caller flags are ORed onto the binding options, so they can only add bits and never
            // clear one already set in BindingInfo.Options.
            int bindingFlags = bindingInfo.Options | additionalBindingFlags;
            string adsPathForDn = AdParser.GetAdsPathForDnS( bindingInfo.ProviderPrefix, bindingInfo.ServerName, dn );
            var monikerObject = (IADsOpenDSObject)AdsMarshal.BindToMoniker( bindingInfo.ProviderPrefix );
            IADs iads = null;
            try {
                iads = (IADs)monikerObject.OpenDSObject( adsPathForDn, bindingInfo.UserFullName, bindingInfo.UserPassword, bindingFlags );
                return new DirectoryEntry( iads.ADsPath, bindingInfo.UserFullName, bindingInfo.UserPassword, (AuthenticationTypes)bindingFlags );
            }
            finally {
                if ( null != iads ) {
                    AdsMarshal.ReleaseComObject( iads );
                }
                AdsMarshal.ReleaseComObject( monikerObject );
            }
        }

        /// <summary>
        /// Uses the binding options exactly as configured, adding no flags.
        /// </summary>
        public static DirectoryEntry CreateDirectoryEntry( BindingInfo bindingInfo, string dn ) {
            return CreateDirectoryEntry( bindingInfo, dn, 0 );
        }

        public static DirectoryEntry CreateDirectoryEntry( BindingInfo bindingInfo, string dn, bool useFastBind ) {
            // FastBind is the only extra flag this overload can add; false leaves the options
            // unchanged.
            int additionalBindingFlags = useFastBind ? (int)AuthenticationTypes.FastBind : 0;
            return CreateDirectoryEntry( bindingInfo, dn, additionalBindingFlags );
        }

        /// <summary>
        /// CacheResults is turned off so a large result set is not held in client memory, and a
        /// nonzero PageSize makes the search paged so results beyond the server's per-query size
        /// limit are still returned.
        /// </summary>
        public static DirectorySearcher CreateDirectorySearcher( DirectoryEntry searchRoot, string filter, string[] propertiesToLoad, SearchScope scope, int pageSize ) {
            return new DirectorySearcher( searchRoot, filter, propertiesToLoad, scope ) {
                CacheResults = false,
                PageSize = pageSize
            };
        }

        /// <summary>
        /// Defaults to pages of 1000 entries.
        /// </summary>
        public static DirectorySearcher CreateDirectorySearcher( DirectoryEntry searchRoot, string filter, string[] propertiesToLoad, SearchScope scope ) {
            return CreateDirectorySearcher( searchRoot, filter, propertiesToLoad, scope, 1000 );
        }

        /// <summary>
        /// Will return null for non-existing property name or for an existing property name with no value.
        /// </summary>
        public static string GetStringForSearchResultProperty( SearchResult searchResult, string propertyName ) {
            // The property name is looked up in the result's property collection; a null here
            // means the attribute was not loaded or not present.
            var properties = searchResult.Properties[propertyName];
            if ( null == properties ) {
                return null;
            }
            int count = properties.Count;
            if ( 0 == count ) {
                return null;
            }
            if ( 1 == count ) {
                // A single value is returned as its ToString() with no line terminator.
                return properties[0].ToString();
            }
            // Multiple values are concatenated with "\r\n" after each one, so ["a","b"] becomes
            // "a\r\nb\r\n", including a trailing separator.
            var result = string.Empty;
            foreach ( object property in properties ) {
                result += property.ToString() + "\r\n";
            }
            return result;
        }

        /// <summary>
        /// Gets the value of a search result's property.
        /// </summary>
        /// <returns>
        /// If the search result does not contain the specified property, returns null.
        /// If the property has only one value, returns it as an object.
        /// If the property has more than one value, returns an object[] containing all values.
        /// </returns>
        public static object GetValueForSearchResultProperty( SearchResult searchResult, string propertyName ) {
            var properties = searchResult.Properties[propertyName];
            if ( null == properties ) {
                return null;
            }
            int count = properties.Count;
            if ( 0 == count ) {
                return null;
            }
            if ( 1 == count ) {
                return properties[0];
            }
            // The values are copied into a new object[] so the caller gets a plain array that does
            // not depend on the search result collection.
            object[] result = new object[count];
            properties.CopyTo( result, 0 );
            return result;
        }

        /// <summary>
        /// IADs.GetEx returns the values as an array even for a single-valued attribute, so callers
        /// can iterate without checking the shape; the as Array cast yields null for anything else.
        /// </summary>
        public static Array GetPropertyValueAsArray( DirectoryEntry dirEntry, string name ) {
            var iads = dirEntry.GetNativeObject() as IADs;
            return iads.GetEx( name ) as Array;
        }

        /// <summary>
        /// When refreshCache is true, only the named attribute is reloaded into the property cache
        /// before reading, so changes made on the server since the last load become visible.
        /// </summary>
        public static Array GetPropertyValueAsArray( DirectoryEntry dirEntry, string name, bool refreshCache ) {
            if ( refreshCache ) {
                dirEntry.RefreshCacheSafely( name );
            }
            return GetPropertyValueAsArray( dirEntry, name );
        }

        /// <summary>
        /// IADs.Get returns a single value for one value and an array for several; the caller must
        /// handle both shapes.
        /// </summary>
        public static object GetPropertyValue( DirectoryEntry dirEntry, string name ) {
            var iads = dirEntry.GetNativeObject() as IADs;
            return iads.Get( name );
        }

        public static object GetPropertyValue( DirectoryEntry dirEntry, string name, bool refreshCache ) {
            if ( refreshCache ) {
                dirEntry.RefreshCacheSafely( name );
            }
            return GetPropertyValue( dirEntry, name );
        }

        /// <summary>
        /// Call CommitChanges after finishing all modifications to the DirectoryEntry object.
        /// </summary>
        public static void SetPropertyValue( DirectoryEntry dirEntry, string name, object value ) {
            var iads = dirEntry.GetNativeObject() as IADs;
            // A long is converted to an IADsLargeInteger before Put, because large-integer
            // attributes are passed to ADSI in that form; the is long test already excludes null,
            // so null goes to the plain Put.
            if ( null != value && value is long ) {
                iads.Put( name, ConvertLongToIADsLargeInteger( (long)value ) );
            }
            else {
                iads.Put( name, value );
            }
        }

        /// <summary>
        /// ADS_PROPERTY_UPDATE replaces every existing value with the given collection.
        /// </summary>
        public static void SetPropertyValues( DirectoryEntry dirEntry, string name, ICollection values ) {
            SetPropertyValues( dirEntry, name, values, ADS_PROPERTY_OPERATION_ENUM.ADS_PROPERTY_UPDATE );
        }

        public static void SetPropertyValues( DirectoryEntry dirEntry, string name, ICollection values, ADS_PROPERTY_OPERATION_ENUM operation ) {
            // The collection is copied into an object[] so the array overload handles the long
            // conversion in one place; an empty collection becomes an empty array.
            object[] objValues = new object[values.Count];
            values.CopyTo( objValues, 0 );
            SetPropertyValues( dirEntry, name, objValues, operation );
        }

        public static void SetPropertyValues( DirectoryEntry dirEntry, string name, object[] values ) {
            SetPropertyValues( dirEntry, name, values, ADS_PROPERTY_OPERATION_ENUM.ADS_PROPERTY_UPDATE );
        }

        /// <summary>
        /// The element type is decided from the first element only: if it is a long, every element
        /// is cast to long and converted, so a mixed array with a long first causes an
        /// InvalidCastException. An empty array skips the check and goes straight to PutEx.
        /// </summary>
        public static void SetPropertyValues( DirectoryEntry dirEntry, string name, object[] values, ADS_PROPERTY_OPERATION_ENUM operation ) {
            var iads = dirEntry.GetNativeObject() as IADs;
            // Don't try to cast the input as List<long> or long[] because Dsget exe may pass us a long[] as an object array
            if ( values.Length > 0 && values[0] is long ) {
                // Each long is wrapped as an IADsLargeInteger and the results are boxed back to
                // object, giving PutEx the variant array it expects.
                object[] valuesArray = values.Cast<long>()
                                             .Select( v => ConvertLongToIADsLargeInteger( v ) )
                                             .Cast<object>()
                                             .ToArray();
                iads.PutEx( (int)operation, name, valuesArray );
            }
            else {
                iads.PutEx( (int)operation, name, values );
            }
        }

        /// <summary>
        /// ADS_PROPERTY_CLEAR removes all values of the attribute, so no value array is passed; the
        /// change stays in the cache until committed.
        /// </summary>
        public static void ClearPropertyValue( DirectoryEntry dirEntry, string name ) {
            var iads = dirEntry.GetNativeObject() as IADs;
            iads.PutEx( (int)ADS_PROPERTY_OPERATION_ENUM.ADS_PROPERTY_CLEAR, name, null );
        }

        /// <summary>
        /// Returns false only for the three listed COM error codes, whether they come from the bind
        /// inside CreateDirectoryEntry or from GetNativeObject; any other COMException and any
        /// non-COM exception reach the caller.
        /// </summary>
        public static bool DirectoryEntryExists( BindingInfo bindingInfo, string dn ) {
            DirectoryEntry de = null;
            object nativeObject = null;
            try {
                de = CreateDirectoryEntry( bindingInfo, dn );
                // force actual bind attempt
                nativeObject = de.GetNativeObject();
            }
            catch ( COMException exc ) {
                if ( exc.ErrorCode != unchecked( (int)0x80072030 ) && // no such object
                    exc.ErrorCode != unchecked( (int)0x8007208D ) && // directory object not found
                    exc.ErrorCode != unchecked( (int)0x80041069 ) ) {
                    throw;
                }

                // We want to return 'false' for these errors
                return false;
            }
            finally {
                // The probe entry is always disposed because the caller gets back only a bool.
                if ( null != de ) { de.Dispose(); }
            }

            // Reached only when no exception occurred; true when a native object was obtained.
            return ( null != nativeObject );
        }

        /// <summary>
        /// ADS_DELETE_FLAG_TREE deletes the object together with its whole subtree in one call,
        /// acting directly on the server rather than through the property cache.
        /// </summary>
        public static void DeleteAdObjectWithChildrenAndLinks( DirectoryEntry dirEntry ) {
            var ads = (IADsDeleteOps)dirEntry.GetNativeObject();
            ads.DeleteObject( (int)ADS_DELETE_FLAG_ENUM.ADS_DELETE_FLAG_TREE );
        }

        /// <summary>
        /// Deletes the object at dn with its subtree and creates a new one with the same RDN and
        /// class under the same parent; as shown here, only the RDN and class carry over from the
        /// deleted object.
        /// </summary>
        public static DirectoryEntry RecreateAdObject( BindingInfo bindingInfo, string dn ) {
            string parentDn = AdParser.GetParentDnForDnS( dn );
            string rdn = AdParser.GetRdnForDnS( dn );
            string objectClass = null;

            // Delete old object & all its children
            using ( var dirEntry = CreateDirectoryEntry( bindingInfo, dn ) ) {
                // The class has to be read before the delete, because afterwards there is nothing
                // left to read it from.
                objectClass = dirEntry.SchemaClassName;
                DeleteAdObjectWithChildrenAndLinks( dirEntry );
            }

            // Create now
            using ( var dirEntryParent = CreateDirectoryEntry( bindingInfo, parentDn ) ) {
                // The parent entry is disposed after AddChildEntry returns; the new child entry is
                // returned to the caller.
                return dirEntryParent.AddChildEntry( rdn, objectClass );
            }
        }

        /// <summary>
        /// The objectClass argument is a fallback: if the object still exists, its own
        /// SchemaClassName replaces it, so the recreated object keeps its old class. If binding
        /// fails with one of the two listed codes, the delete is skipped and the object is created
        /// with the given objectClass. Any other COM error stops the operation before anything is
        /// created.
        /// </summary>
        public static DirectoryEntry RecreateAdObject( BindingInfo bindingInfo, string dn, string objectClass ) {
            string parentDn = AdParser.GetParentDnForDnS( dn );
            string rdn = AdParser.GetRdnForDnS( dn );

            // Delete old object & all its children
            try {
                using ( var dirEntry = CreateDirectoryEntry( bindingInfo, dn ) ) {
                    objectClass = dirEntry.SchemaClassName;
                    DeleteAdObjectWithChildrenAndLinks( dirEntry );
                }
            }
            catch ( COMException exc ) {
                if ( exc.ErrorCode != unchecked( (int)0x80072030 ) && // no such object
                     exc.ErrorCode != unchecked( (int)0x80040FA0 ) ) {
                    throw;
                }
            }

            // Create now
            using ( var dirEntryParent = CreateDirectoryEntry( bindingInfo, parentDn ) ) {
                return dirEntryParent.AddChildEntry( rdn, objectClass );
            }
        }

        /// <summary>
        /// Returns only the DN from GetLookupInfoForSid and discards the printable name; an empty
        /// string means no SID was given, no match was found, or the lookup raised a COM error.
        /// </summary>
        public static string LookupDnForSid( BindingInfo bindingInfo, byte[] sid ) {
            if ( null == sid || 0 == sid.Length ) {
                return string.Empty;
            }
            string dn = string.Empty;
            GetLookupInfoForSid( bindingInfo, sid, out dn );
            return dn;
        }

        /// <summary>
        /// Returns the printable name instead and discards the DN.
        /// </summary>
        public static string LookupUserPrintableNameForSid( BindingInfo bindingInfo, byte[] sid ) {
            if ( null == sid || 0 == sid.Length ) {
                return string.Empty;
            }
            string dn;
            return GetLookupInfoForSid( bindingInfo, sid, out dn );
        }

        /// <summary>
        /// An empty or null DN gives an empty array, not null. For an existing object without a
        /// byte[] objectSid, the as cast returns null, so callers must handle both results.
        /// </summary>
        public static byte[] LookupSidForDn( BindingInfo bindingInfo, string dn ) {
            if ( null == dn || string.Empty == dn ) {
                return new byte[0];
            }
            byte[] sid;
            using ( var de = CreateDirectoryEntry( bindingInfo, dn ) ) {
                // do not catch exception, just bubble it if the 'dn' cannot be found
                de.RefreshCacheSafely( LdapNamesOfWellKnownAdAttributes.objectSid );
                sid = de.Properties[LdapNamesOfWellKnownAdAttributes.objectSid].Value as byte[];
            }
            return sid;
        }

        /// <summary>
        /// Binding errors for a missing DN reach the caller, while an empty DN returns Guid.Empty
        /// without contacting the server.
        /// </summary>
        public static Guid LookupGuidForDn( BindingInfo bindingInfo, string dn ) {
            if ( null == dn || string.Empty == dn ) {
                return Guid.Empty;
            }
            Guid guid;
            using ( var de = CreateDirectoryEntry( bindingInfo, dn ) ) {
                // do not catch exception, just bubble it if the 'dn' cannot be found
                de.RefreshCacheSafely( LdapNamesOfWellKnownAdAttributes.objectGuid );
                guid = de.GetGuid();
            }
            return guid;
        }

        /// <summary>
        /// new Guid(bytes) requires exactly 16 bytes and throws ArgumentException for any other
        /// nonzero length.
        /// </summary>
        public static string LookupDnForGuid( BindingInfo bindingInfo, byte[] bytes ) {
            if ( null == bytes || 0 == bytes.Length ) {
                return string.Empty;
            }
            string dn = string.Empty;
            GetLookupInfoForGuid( bindingInfo, new Guid( bytes ), out dn );
            return dn;
        }

        /// <summary>
        /// No guard for Guid.Empty here because GetLookupInfoForGuid already returns empty strings
        /// for it.
        /// </summary>
        public static string LookupDnForGuid( BindingInfo bindingInfo, Guid guid ) {
            string dn;
            GetLookupInfoForGuid( bindingInfo, guid, out dn );
            return dn;
        }

        /// <summary>
        /// new Guid(string) throws FormatException for text that is not a valid GUID format.
        /// </summary>
        public static string LookupDnForGuid( BindingInfo bindingInfo, string stringGuid ) {
            if ( string.IsNullOrEmpty( stringGuid ) ) {
                return string.Empty;
            }
            string dn;
            GetLookupInfoForGuid( bindingInfo, new Guid( stringGuid ), out dn );
            return dn;
        }

        /// <summary>
        /// Returns the printable name and puts the DN in dn, both empty when there is no result. dn
        /// is set first so every early return leaves it defined.
        /// </summary>
        public static string GetLookupInfoForSid( BindingInfo bindingInfo, byte[] bytes, out string dn ) {
            dn = string.Empty;

            if ( null == bytes || 0 == bytes.Length ) {
                return string.Empty;
            }

            // make sure bytes is not all zeros
            bool allZeros = true;
            // An all-zero buffer is treated like an empty one and returns without a lookup call.
            foreach ( byte b in bytes ) {
                if ( 0 != b ) {
                    allZeros = false;
                    break;
                }
            }
            if ( allZeros ) {
                return string.Empty;
            }

            EDSILookupClass lookup = null;
            EDSILookupInfoList infoList = null;
            try {
                lookup = new EDSILookupClass();

                // The lookup object is bound to the server root path built from the server name
                // and an empty DN, using the same credentials and option flags as every other
                // bind.
                lookup.Initialize2( AdParser.GetAdsPathForDnS( bindingInfo.ServerName, string.Empty ),
                                    bindingInfo.UserFullName,
                                    bindingInfo.UserPassword,
                                    bindingInfo.Options );

                // LookupSIDs takes an array of SIDs; exactly one is passed, so at most one result
                // is used.
                infoList = lookup.LookupSIDs( new object[] { bytes } );

                // Only the first result is used: the return inside the loop exits after setting dn
                // from it. An empty list falls through to the final return with dn still empty.
                foreach ( EDSILookupInfo info in infoList ) {
                    dn = info.DN;
                    return info.PrintableName;
                }
            }
            catch ( COMException ) {
                // Any COM failure during initialization, lookup or enumeration is turned into an
                // empty result instead of an exception.
                return string.Empty;
            }
            finally {
                // Both COM objects are released on every path, including the returns from inside
                // the loop and the catch.
                if ( null != infoList ) {
                    AdsMarshal.ReleaseComObject( infoList );
                    infoList = null;
                }
                if ( null != lookup ) {
                    AdsMarshal.ReleaseComObject( lookup );
                    lookup = null;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Works the same way as GetLookupInfoForSid but matches by GUID; Guid.Empty returns empty
        /// strings without a call.
        /// </summary>
        public static string GetLookupInfoForGuid( BindingInfo bindingInfo, Guid guid, out string dn ) {
            dn = string.Empty;

            if ( Guid.Empty == guid ) {
                return string.Empty;
            }

            EDSILookupClass lookup = null;
            EDSILookupInfoList infoList = null;
            try {
                lookup = new EDSILookupClass();

                lookup.Initialize2( AdParser.GetAdsPathForDnS( bindingInfo.ServerName, string.Empty ),
                                    bindingInfo.UserFullName,
                                    bindingInfo.UserPassword,
                                    bindingInfo.Options );

                // ToByteArray produces the same 16-byte layout that new Guid(bytes) reads in
                // LookupDnForGuid, so a GUID read from objectGUID bytes round-trips unchanged.
                infoList = lookup.LookupGUIDs( new object[] { guid.ToByteArray() } );

                foreach ( EDSILookupInfo info in infoList ) {
                    dn = info.DN;
                    return info.PrintableName;
                }
            }
            catch ( COMException ) {
                return string.Empty;
            }
            finally {
                if ( null != infoList ) {
                    AdsMarshal.ReleaseComObject( infoList );
                    infoList = null;
                }
                if ( null != lookup ) {
                    AdsMarshal.ReleaseComObject( lookup );
                    lookup = null;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds a DOMAIN\account style name from the DN's NetBIOS domain part, derived by
        /// AdParser from the DN text, plus the object's sAMAccountName.
        /// </summary>
        public static string LookupUserPrintableNameForDn( BindingInfo bindingInfo, string dn ) {
            if ( string.IsNullOrEmpty( dn ) ) {
                return string.Empty;
            }
            string sam;
            string printableName;
            using ( var de = CreateDirectoryEntry( bindingInfo, dn ) ) {
                de.RefreshCacheSafely(LdapNamesOfWellKnownAdAttributes.samAccountName);
                sam = de.Properties[LdapNamesOfWellKnownAdAttributes.samAccountName].Value as string;
                // If the object has no sAMAccountName, sam is null and concatenates as empty, so
                // the result ends with the backslash.
                printableName = AdParser.GetNetbiosDomainNameS(dn) + @"\" + sam;
            }
            return printableName;
        }

        /// <summary>
        /// An empty DN returns an empty array before the null checks, so a null bindingInfo is only
        /// rejected when a DN is given. The result is parallel to propertyNames: index i holds the
        /// value of propertyNames[i], which is null when the attribute has no value and an object[]
        /// when it has several.
        /// </summary>
        public static object[] LookupPropertiesForDn( BindingInfo bindingInfo, string dn, string[] propertyNames ) {
            if ( string.IsNullOrEmpty( dn ) ) {
                return new string[0];
            }
            if ( null == bindingInfo ) {
                throw new ArgumentNullException( "bindingInfo" );
            }
            if ( null == propertyNames ) {
                throw new ArgumentNullException( "propertyNames" );
            }
            object[] values = new object[propertyNames.Length];
            using ( var de = CreateDirectoryEntry( bindingInfo, dn ) ) {
                // All requested attributes are reloaded in a single refresh before any of them is
                // read.
                de.RefreshCacheSafely( propertyNames );
                for ( int i = 0; i < values.Length; i++ ) {
                    values[i] = de.Properties[propertyNames[i]].Value;
                }
            }
            return values;
        }

        /// <summary>
        /// Always returns an array: several values are passed through as the array, a single value
        /// is wrapped, and a missing attribute gives a one-element array holding null. An empty DN
        /// gives an empty array.
        /// </summary>
        public static object[] LookupMultivaluedPropertyForDn( BindingInfo bindingInfo, string dn, string propertyName ) {
            if ( string.IsNullOrEmpty( dn ) ) {
                return new string[0];
            }
            if ( null == bindingInfo ) {
                throw new ArgumentNullException( "bindingInfo" );
            }
            if ( null == propertyName ) {
                throw new ArgumentNullException( "propertyName" );
            }

            object[] value;
            using ( var de = CreateDirectoryEntry( bindingInfo, dn ) ) {
                de.RefreshCacheSafely( propertyName );
                var propertyValue = de.Properties[propertyName].Value;
                value = propertyValue is Array ? (object[])propertyValue : new[] { propertyValue };
            }
            return value;
        }

        /// <summary>
        /// Returns null for an empty DN; otherwise returns the raw Value, which can be null, a
        /// single object, or an object[] for several values.
        /// </summary>
        public static object LookupPropertyForDn( BindingInfo bindingInfo, string dn, string propertyName ) {
            if ( string.IsNullOrEmpty( dn ) ) {
                return null;
            }
            if ( null == bindingInfo ) {
                throw new ArgumentNullException( "bindingInfo" );
            }
            if ( null == propertyName ) {
                throw new ArgumentNullException( "propertyName" );
            }
            object value;
            using ( var de = CreateDirectoryEntry( bindingInfo, dn ) ) {
                de.RefreshCacheSafely( propertyName );
                value = de.Properties[propertyName].Value;
            }
            return value;
        }

        /// <summary>
        /// Binds to the server root (empty DN), walks its immediate children and collects the
        /// distinguishedName of each one whose class is domainDns. The result is empty, not null,
        /// when there is none.
        /// </summary>
        public static string[] GetManagedDomainDNs( BindingInfo bindingInfo ) {
            string[] dnc;
            using ( DirectoryEntry rootEntry = CreateDirectoryEntry( bindingInfo, string.Empty ) ) {
                var localList = new ArrayList();
                foreach ( DirectoryEntry de in rootEntry.GetChildren() ) {
                    // Each enumerated child is disposed, matching or not, because only its
                    // distinguishedName value is kept.
                    using ( de ) {
                        if ( String.Equals( de.SchemaClassName,
                                            WellKnownObjectClasses.domainDns,
                                            StringComparison.OrdinalIgnoreCase ) ) {
                            localList.Add( de.Properties[LdapNamesOfWellKnownAdAttributes.distinguishedName].Value );
                        }
                    }
                }

                dnc = new string[localList.Count];
                if ( localList.Count > 0 ) {
                    localList.CopyTo( 0, dnc, 0, localList.Count );
                }
            }
            return dnc;
        }

        /// <summary>
        /// Returns the Path of the first domainDns child in enumeration order, or null when there
        /// is none; the using block disposes that child even on the early return.
        /// </summary>
        public static string GetAdsPathOfFirstManagedDomain( BindingInfo bindingInfo ) {
            using ( DirectoryEntry rootEntry = CreateDirectoryEntry( bindingInfo, string.Empty ) ) {
                foreach ( DirectoryEntry de in rootEntry.GetChildren() ) {
                    using ( de ) {
                        if ( String.Equals( de.SchemaClassName, WellKnownObjectClasses.domainDns, StringComparison.OrdinalIgnoreCase ) ) {
                            return de.Path;
                        }
                    }
                }
            }
            return null;
        }

        public static bool IsServerAvailable( BindingInfo bindingInfo ) {
            return IsServerAvailable( bindingInfo, false );
        }

        /// <summary>
        /// Reading the root's native GUID forces a server round trip. Only a failure during that
        /// read is caught; an exception from CreateDirectoryEntry, which already opens the object,
        /// reaches the caller whatever throwException is set to.
        /// </summary>
        public static bool IsServerAvailable( BindingInfo bindingInfo, bool throwException ) {
            using ( DirectoryEntry rootEntry = CreateDirectoryEntry( bindingInfo, string.Empty ) ) {
                try {
                    // This evaluation serves only as a probe.
                    GC.KeepAlive(rootEntry.GetNativeGuid());
                }
                catch ( Exception exc ) {
                    if ( throwException ) {
                        throw exc;
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// With throwException false, any failure, including a missing object or attribute, gives
        /// null, so null cannot tell "unavailable" from "no version stored".
        /// </summary>
        public static string GetArsServiceVersion( BindingInfo bindingInfo, bool throwException ) {
            try {
                return GetArsServiceVersion( bindingInfo );
            }
            catch ( Exception ex ) {
                if ( throwException ) {
                    throw ex;
                }
                return null;
            }
        }

        /// <summary>
        /// Reads the version string from a fixed configuration object addressed relative to the
        /// server root. The cast to string gives null when the attribute is empty and throws if the
        /// stored value is not a string.
        /// </summary>
        public static string GetArsServiceVersion( BindingInfo bindingInfo ) {
            string version;
            using ( var de = CreateDirectoryEntry( bindingInfo, "CN=Version Information,CN=Server Configuration,CN=Configuration" ) ) {
                de.RefreshCacheSafely( LdapNamesOfWellKnownAdAttributes.edsaVersionProductVersion );
                version = (string)de.Properties[LdapNamesOfWellKnownAdAttributes.edsaVersionProductVersion].Value;
            }
            return version;
        }

        /// <summary>
        /// Renames a child of the given parent by calling MoveHere on the parent's IADsContainer interface with the new name,
        /// then creates a new DirectoryEntry for the renamed object.
        /// Returns a DirectoryEntry whose NativeObject is not null. Make sure to dispose of this object when finished.
        /// </summary>
        public static DirectoryEntry RenameDirectoryEntry( BindingInfo bindingInfo, DirectoryEntry dirEntryParent, string oldRdn, string newRdn ) {
            var parentContainer = (IADsContainer)dirEntryParent.GetNativeObject();
            // The old object's ADsPath is built from the server name and a DN made of oldRdn plus
            // the DN parsed from the parent's Path; oldRdn and newRdn are full RDNs including the
            // attribute prefix, such as CN=....
            string oldname = AdParser.GetAdsPathForDnS( bindingInfo.ServerName, AdParser.BuildDnS( oldRdn, AdParser.GetDnForAdsPathS( dirEntryParent.Path ) ) );
            // MoveHere into the same container with a new name performs a rename, and it returns
            // the renamed object already bound.
            var ads = (IADs)parentContainer.MoveHere( oldname, newRdn );
            // Add method doesn't add any binding flags, such as FastBind, so be sure to specify same flags as normal as the original binding info options.
            return CreateDirectoryEntry( ads, ads.ADsPath, bindingInfo.UserFullName, bindingInfo.UserPassword, (AuthenticationTypes)bindingInfo.Options );
        }

        /// <summary>
        /// Parses object's parameters attribute and gets value associated with specified parameter name.
        /// </summary>
        public static string GetParameterFromSearchResult( SearchResult searchResult, string parameterName ) {
            // Each value of the parameters attribute is expected to look like <name>value</name>;
            // for "<Timeout>30</Timeout>" and parameterName "Timeout" the result is "30". The tag
            // match is case-sensitive, the closing tag must match the opening one through the \1
            // backreference, and if several values carry the same tag the last one wins. No match
            // gives an empty string.
            string value = string.Empty;
            object parametersObj = GetValueForSearchResultProperty( searchResult, LdapNamesOfWellKnownAdAttributes.edsaParameters );
            if ( null != parametersObj ) {
                var parametersTagRegExp = new Regex( @"^[<]([^>]*)[>]" );
                // Without RegexOptions.Singleline, . does not match a newline, so a value spanning
                // lines fails this pattern and leaves the result unchanged.
                var parametersPairsRegExp = new Regex( @"^[<]([^>]*)[>](.*)[<]/\1[>]$" );
                // A single value comes back as a plain object and several as object[], so both
                // cases are turned into one sequence here.
                var parameterStrings = parametersObj as object[] ?? new[] { parametersObj };
                foreach ( string parameterString in parameterStrings ) {
                    Match tagMatch = parametersTagRegExp.Match( parameterString );
                    if ( tagMatch.Success && tagMatch.Groups[1].Value == parameterName ) {
                        Match valueMatch = parametersPairsRegExp.Match( parameterString );
                        if ( valueMatch.Success && valueMatch.Groups.Count > 2 ) {
                            value = valueMatch.Groups[2].Value;
                        }
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Splits the 64-bit value into two 32-bit halves for the COM large-integer object. For
        /// 0x0000000100000002, HighPart is 1 and LowPart is 2; for -1, both halves are 0xFFFFFFFF,
        /// stored as int -1.
        /// </summary>
        public static IADsLargeInteger ConvertLongToIADsLargeInteger( long from ) {
            IADsLargeInteger to = new LargeIntegerClass();
            to.HighPart = (int)( ( from >> 32 ) & 0x00000000FFFFFFFF );
            to.LowPart = (int)( ( from >> 0 ) & 0x00000000FFFFFFFF );
            return to;
        }

        public static long ConvertIADsLargeIntegerToLong( IADsLargeInteger from ) {
            // The casts through uint stop sign extension. With HighPart 1 and LowPart -1, (uint)-1
            // is 0xFFFFFFFF and the result is 0x1FFFFFFFF (8589934591); without the uint cast,
            // LowPart -1 would widen to all ones and overwrite the high half through the OR.
            long to = ( ( (long)(uint)from.HighPart ) << 32 ) & unchecked( (long)0xFFFFFFFF00000000 );
            to |= (uint)from.LowPart;
            return to;
        }

    }

}
