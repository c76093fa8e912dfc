/*
 * Supplies the low-level directory operations a creation strategy calls, mostly passing straight
 * to AdObjectManager, AdsiUtility or DirectoryEntry; ConnectorImpl hands one instance to the user
 * creation strategy. The one method with its own logic edits the entry's security descriptor. It
 * grants or denies a password-change extended right to both Everyone and Self, then writes the
 * access rules back and commits them.
 */
using System;
using System.Collections;
using System.DirectoryServices;

using NLog;

using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.Connectors.AdConnectorBase;

using System.Security.Principal;
using System.Security.AccessControl;

namespace Torritix.QuickConnect.Connectors.AdamConnector
{

    class CreationStrategyNativeOperations : ICreationStrategyNativeOperations
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public DirectoryEntry CreateDirectoryObject(BindingInfo bindingInfo, string dnOfParentContainer, string nameOfNewObject, string namingAttribute, string objectClassOfNewObject)
        {
            return AdObjectManager.CreateDirectoryObject(bindingInfo, dnOfParentContainer, nameOfNewObject, namingAttribute, objectClassOfNewObject);
        }

        public void SetPropertyValues(DirectoryEntry dirEntry, string name, ICollection values)
        {
            AdsiUtility.SetPropertyValues(dirEntry, name, values);
        }

        public void SetPropertyValue(DirectoryEntry dirEntry, string name, object value)
        {
            AdsiUtility.SetPropertyValue(dirEntry, name, value);
        }

        public void SetChangePasswordRight(DirectoryEntry dirEntry, bool value)
        {
            // Sets or removes user cannot change password right.
            var changePswdGuid = new Guid("{AB721A53-1E2F-11D0-9819-00AA0040529B}");
            
            ActiveDirectorySecurity dirSec = dirEntry.ObjectSecurity;
            
            // true grants the right and false denies it, and the same type is applied to both
            // principals.
            var ACT = value ? AccessControlType.Allow : AccessControlType.Deny;

            try
            {
                bool modified = Utils.SetExtendedRightToSecurityDescriptor(
                        dirSec,
                        new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                        changePswdGuid,
                        ACT);

                log.Debug("SetExtendedRightToSecurityDescriptor: WorldSid, modified={0}, newAccessControlType={1}", modified, ACT);

                // The returned flag is only logged; the write-back and commit below run whether or
                // not either call changed the descriptor.
                modified = Utils.SetExtendedRightToSecurityDescriptor(
                        dirSec,
                        new SecurityIdentifier(WellKnownSidType.SelfSid, null),
                        changePswdGuid,
                        ACT);

                log.Debug("SetExtendedRightToSecurityDescriptor: SelfSid, modified={0}, newAccessControlType={1}", modified, ACT);

                // Only the Access section is copied back, leaving the owner, group and audit parts
                // untouched.
                dirEntry.ObjectSecurity.SetSecurityDescriptorBinaryForm(dirSec.GetSecurityDescriptorBinaryForm(), AccessControlSections.Access);

                dirEntry.CommitChanges();
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller gets no exception and the entry
                // may keep its previous rights.
                log.ErrorException("Can't SetExtendedRightToSecurityDescriptor for WorldSid or for SelfSid", ex);
            }
        }

        public void DeleteTree(DirectoryEntry dirEntry)
        {
            dirEntry.DeleteTree();
        }

        public void CommitChanges(DirectoryEntry dirEntry)
        {
            dirEntry.CommitChanges();
        }
    }
}
