using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using Interop.ActiveDs;
using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.AdConnectorBase.ObjectReferenceStrategies
{
    /// <summary>
    /// Writes the DNs of the referenced objects to the reference attribute of the object itself.
    /// </summary>
    public class CommonUpdateObjectReferenceStrategy : UpdateObjectReferenceStrategy
    {
        public override void UpdateReferenceAttribute(BindingInfo bindingInfo, SystemEntry rootEntry, string referenceAttributeName, QcAttributeOperation operation, IEnumerable<SystemEntry> references)
        {
            object[] dns = references.Select(r => (object)r.Path).ToArray();

            using (DirectoryEntry entry = AdsiUtility.CreateDirectoryEntry(bindingInfo, rootEntry.Path))
            {
                if (operation == QcAttributeOperation.Replace && dns.Length == 0)
                {
                    AdsiUtility.ClearPropertyValue(entry, referenceAttributeName);
                }
                else if (dns.Length > 0)
                {
                    AdsiUtility.SetPropertyValues(entry, referenceAttributeName, dns,
                        operation == QcAttributeOperation.Add ? ADS_PROPERTY_OPERATION_ENUM.ADS_PROPERTY_APPEND :
                        operation == QcAttributeOperation.Delete ? ADS_PROPERTY_OPERATION_ENUM.ADS_PROPERTY_DELETE :
                        ADS_PROPERTY_OPERATION_ENUM.ADS_PROPERTY_UPDATE);
                }

                ((IADs)entry.GetNativeObject()).SetInfo();
            }
        }
    }
}
