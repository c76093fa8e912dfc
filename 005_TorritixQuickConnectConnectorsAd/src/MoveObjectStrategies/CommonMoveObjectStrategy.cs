using System;
using System.DirectoryServices;
using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.Connectors.AdsiConnector.MoveObjectStrategies;

namespace Torritix.QuickConnect.Connectors.AdConnectorBase.MoveObjectStrategies
{
    /// <summary>
    /// Moves or renames the object in one directory operation; the naming attribute stays the
    /// one of its current RDN.
    /// </summary>
    public class CommonMoveObjectStrategy : IMoveObjectStrategy
    {
        public virtual SystemEntry MoveObject(BindingInfo bindingInfo, SystemEntry targetObject, string newParentPath, string newName, QcAttributeNameCollection attributesToLoad)
        {
            string newRdn = GetNewRdn(targetObject.Path, newName);
            string newDn = AdParser.BuildDnS(newRdn, newParentPath);

            using (DirectoryEntry entry = AdsiUtility.CreateDirectoryEntry(bindingInfo, targetObject.Path))
            {
                try
                {
                    if (string.Equals(AdParser.GetParentDnForDnS(targetObject.Path), newParentPath, StringComparison.OrdinalIgnoreCase))
                    {
                        entry.Rename(newRdn);
                    }
                    else
                    {
                        using (DirectoryEntry newParent = AdsiUtility.CreateDirectoryEntry(bindingInfo, newParentPath))
                        {
                            entry.MoveTo(newParent, newRdn);
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!string.Equals(newDn, targetObject.Path, StringComparison.OrdinalIgnoreCase) &&
                        AdsiUtility.DirectoryEntryExists(bindingInfo, newDn))
                    {
                        throw new ObjectAlreadyExistException(newName, ex);
                    }

                    throw;
                }
            }

            using (DirectoryEntry moved = AdsiUtility.CreateDirectoryEntry(bindingInfo, newDn))
            {
                return Utils.MakeSystemEntryForDirectoryEntry(targetObject.ObjectType, newDn, moved, attributesToLoad);
            }
        }

        /// <summary>
        /// Gets the RDN for the new name under the naming attribute of the current DN,
        /// e.g. "CN=Old,OU=x" and "New" give "CN=New".
        /// </summary>
        public static string GetNewRdn(string currentDn, string newName)
        {
            string rdn = AdParser.GetRdnForDnS(currentDn);
            return AdParser.BuildRdnS(rdn.Substring(0, rdn.IndexOf('=')), newName);
        }
    }
}
