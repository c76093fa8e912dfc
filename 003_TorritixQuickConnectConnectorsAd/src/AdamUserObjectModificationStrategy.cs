/*
 * Applies attribute changes to a user entry and handles passwords separately. Two reserved
 * attribute names carry the new and old password; the general loop skips them, and they are
 * written to userPassword as UTF-8 bytes. All changes are committed together, and the refreshed
 * entry is read back with the requested attributes.
 */
using System;
using System.Text;
using System.DirectoryServices;

using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.Connectors.AdConnectorBase;
using Torritix.QuickConnect.Connectors.AdsiConnector.ModificationObjectStrategies;

using Interop.ActiveDs;

namespace Torritix.QuickConnect.Connectors.AdamConnector
{
    public class AdamUserObjectModificationStrategy : CommonObjectModificationStrategy
    {
        public override SystemEntry ModifyObject(BindingInfo bindingInfo, SystemEntry targetObject, QcAttributeModificationCollection attributes, QcAttributeNameCollection attributesToLoad)
        {
            // The null checks below treat a password entry that is absent from the collection as
            // null.
            QcAttributeModification newPasswordModification = attributes["password_C582DC29-4195-47a1-9753-074AA70F7B6F"];
            QcAttributeModification oldPasswordModification = attributes["oldPassword_C582DC29-4195-47a1-9753-074AA70F7B6F"];

            using (DirectoryEntry obj = AdsiUtility.CreateDirectoryEntry(bindingInfo, targetObject.Path))
            {
                foreach (var attr in attributes)
                {
                    // Reference comparison skips exactly the two password objects found above, so
                    // no other attribute is left out.
                    if (ReferenceEquals(attr, newPasswordModification) || 
                        ReferenceEquals(attr, oldPasswordModification)) continue;
                    SetAttribute(obj, attr);
                }

                // When both passwords are given, the old value is deleted and the new one appended
                // within one commit. An old password given alone is ignored.
                if(oldPasswordModification != null && newPasswordModification != null)
                {
                    AdsiUtility.SetPropertyValues(obj, "userPassword", new object[] { Encoding.UTF8.GetBytes(oldPasswordModification.GetStringValue()) },
                        ADS_PROPERTY_OPERATION_ENUM.ADS_PROPERTY_DELETE);
                    AdsiUtility.SetPropertyValues(obj, "userPassword", new object[] { Encoding.UTF8.GetBytes(newPasswordModification.GetStringValue()) },
                        ADS_PROPERTY_OPERATION_ENUM.ADS_PROPERTY_APPEND);
                
                }
                else if(newPasswordModification != null)
                {
                    // When only a new password is given, the value is replaced outright, with no
                    // old value to match.
                    AdsiUtility.SetPropertyValue(obj, "userPassword", Encoding.UTF8.GetBytes(newPasswordModification.GetStringValue()));
                }

                try
                {
                    CommitChanges(obj);

                    return Utils.MakeSystemEntryForDirectoryEntry(targetObject.ObjectType, targetObject.Path, obj, attributesToLoad);
                }
                catch(Exception e)
                {
                    // Failures are logged at debug level and rethrown unchanged.
                    log.DebugException("Failed!", e);
                    throw;
                }
            }
        }
    }
}
