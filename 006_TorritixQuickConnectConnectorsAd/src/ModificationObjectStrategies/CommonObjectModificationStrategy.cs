using System.DirectoryServices;
using Interop.ActiveDs;
using NLog;
using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.AdsiConnector.ModificationObjectStrategies
{
    /// <summary>
    /// Writes each modification to the object's property cache and commits them all at once.
    /// </summary>
    public class CommonObjectModificationStrategy : IObjectModificationStrategy
    {
        protected static readonly Logger log = LogManager.GetCurrentClassLogger();

        public virtual SystemEntry ModifyObject(BindingInfo bindingInfo, SystemEntry targetObject, QcAttributeModificationCollection attributes, QcAttributeNameCollection attributesToLoad)
        {
            using (DirectoryEntry obj = AdsiUtility.CreateDirectoryEntry(bindingInfo, targetObject.Path))
            {
                foreach (QcAttributeModification attribute in attributes)
                {
                    this.SetAttribute(obj, attribute);
                }

                this.CommitChanges(obj);

                return Utils.MakeSystemEntryForDirectoryEntry(targetObject.ObjectType, targetObject.Path, obj, attributesToLoad);
            }
        }

        /// <summary>
        /// Writes one modification to the property cache: Add appends the values, Delete removes
        /// them, Replace sets them; Delete or Replace without values clears the attribute.
        /// </summary>
        protected virtual void SetAttribute(DirectoryEntry obj, QcAttributeModification attribute)
        {
            if (attribute.Values.Count == 0 && attribute.Operation != QcAttributeOperation.Add)
            {
                AdsiUtility.ClearPropertyValue(obj, attribute.Name);
                return;
            }

            ADS_PROPERTY_OPERATION_ENUM operation =
                attribute.Operation == QcAttributeOperation.Add ? ADS_PROPERTY_OPERATION_ENUM.ADS_PROPERTY_APPEND :
                attribute.Operation == QcAttributeOperation.Delete ? ADS_PROPERTY_OPERATION_ENUM.ADS_PROPERTY_DELETE :
                ADS_PROPERTY_OPERATION_ENUM.ADS_PROPERTY_UPDATE;

            AdsiUtility.SetPropertyValues(obj, attribute.Name, attribute.Values, operation);
        }

        /// <summary>
        /// Writes the property cache to the directory (IADs.SetInfo).
        /// </summary>
        protected virtual void CommitChanges(DirectoryEntry obj)
        {
            ((IADs)obj.GetNativeObject()).SetInfo();
        }
    }
}
