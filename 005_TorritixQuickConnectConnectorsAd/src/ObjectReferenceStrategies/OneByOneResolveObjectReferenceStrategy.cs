using System.Collections.Generic;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.Connectors.AdsiConnector.ObjectReferenceStrategies;

namespace Torritix.QuickConnect.Connectors.AdConnectorBase.ObjectReferenceStrategies
{
    /// <summary>
    /// Reads the DNs stored in the reference attribute and binds to each referenced object in turn.
    /// </summary>
    public class OneByOneResolveObjectReferenceStrategy : ResolveObjectReferenceStrategy
    {
        public override IEnumerable<SystemEntry> GetResolvedReferences(BindingInfo bindingInfo, SystemEntry rootEntry, string referenceAttributeName, QcAttributeNameCollection attributesToLoad)
        {
            var dns = new List<string>();

            using (DirectoryEntry root = AdsiUtility.CreateDirectoryEntry(bindingInfo, rootEntry.Path))
            {
                root.RefreshCache(new[] { referenceAttributeName });

                foreach (object value in root.Properties[referenceAttributeName])
                {
                    string dn = value as string;
                    if (dn == null)
                    {
                        throw new AdConnectorBaseException(string.Format(ErrorStrings.CanNotGetInformationAboutObjectReference, rootEntry.Path));
                    }

                    dns.Add(dn);
                }
            }

            foreach (string dn in dns)
            {
                SystemEntry reference;

                try
                {
                    using (DirectoryEntry entry = AdsiUtility.CreateDirectoryEntry(bindingInfo, dn))
                    {
                        reference = Utils.MakeSystemEntryForDirectoryEntry(entry.SchemaClassName, dn, entry, attributesToLoad);
                    }
                }
                catch (COMException ex)
                {
                    throw new AdConnectorBaseException(string.Format(ErrorStrings.CanNotResolveObjectReference, dn), ex);
                }

                yield return reference;
            }
        }
    }
}
