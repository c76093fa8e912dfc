using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.InteropServices;
using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.AdsiConnector.ObjectReferenceStrategies
{
    /// <summary>
    /// Reads the DNs stored in the reference attribute and binds to each referenced object in turn.
    /// </summary>
    public class OneByOneResolveObjectReferenceStrategy : ResolveObjectReferenceStrategy
    {
        private readonly IResolveObjectReferenceStrategyNativeOperations nativeOperations;

        public OneByOneResolveObjectReferenceStrategy()
            : this(new ResolveObjectReferenceStrategyNativeOperations())
        {
        }

        public OneByOneResolveObjectReferenceStrategy(IResolveObjectReferenceStrategyNativeOperations nativeOperations)
        {
            this.nativeOperations = nativeOperations;
        }

        public override IEnumerable<SystemEntry> GetResolvedReferences(BindingInfo bindingInfo, SystemEntry rootEntry, string referenceAttributeName, QcAttributeNameCollection attributesToLoad)
        {
            Array values;

            using (DirectoryEntry root = this.nativeOperations.CreateDirectoryEntry(bindingInfo, rootEntry.Path))
            {
                try
                {
                    values = this.nativeOperations.GetPropertyValueAsArray(root, referenceAttributeName, true);
                }
                catch (COMException)
                {
                    // The attribute holds no value
                    yield break;
                }
            }

            foreach (object value in values)
            {
                string dn = value as string;
                if (dn == null)
                {
                    throw new AdsiConnectorBaseException(string.Format(ErrorStrings.CanNotGetInformationAboutObjectReference, rootEntry.Path));
                }

                SystemEntry reference;

                try
                {
                    using (DirectoryEntry entry = this.nativeOperations.CreateDirectoryEntry(bindingInfo, dn))
                    {
                        this.nativeOperations.RefreshCache(entry, attributesToLoad.ToArray());
                        reference = Utils.MakeSystemEntryForDirectoryEntry(entry.SchemaClassName, dn, entry, attributesToLoad);
                    }
                }
                catch (COMException ex)
                {
                    throw new AdsiConnectorBaseException(string.Format(ErrorStrings.CanNotResolveObjectReference, dn), ex);
                }

                yield return reference;
            }
        }
    }

    /// <summary>
    /// The directory calls of <see cref="OneByOneResolveObjectReferenceStrategy"/>, made through ADSI.
    /// </summary>
    public class ResolveObjectReferenceStrategyNativeOperations : IResolveObjectReferenceStrategyNativeOperations
    {
        public DirectoryEntry CreateDirectoryEntry(BindingInfo bindingInfo, string dn)
        {
            return AdsiUtility.CreateDirectoryEntry(bindingInfo, dn);
        }

        public Array GetPropertyValueAsArray(DirectoryEntry dirEntry, string name, bool refreshCache)
        {
            return AdsiUtility.GetPropertyValueAsArray(dirEntry, name, refreshCache);
        }

        public void RefreshCache(DirectoryEntry dirEntry, string[] propertyNames)
        {
            dirEntry.RefreshCache(propertyNames);
        }
    }
}
