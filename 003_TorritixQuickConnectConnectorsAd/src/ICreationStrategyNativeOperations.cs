/*
 * Declares the directory operations the user creation strategy performs on a DirectoryEntry, which
 * it calls instead of using DirectoryEntry directly.
 */
using System.Collections;
using System.DirectoryServices;
using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.Connectors.AdConnectorBase;

namespace Torritix.QuickConnect.Connectors.AdamConnector
{
    interface ICreationStrategyNativeOperations
    {
        DirectoryEntry CreateDirectoryObject(BindingInfo bindingInfo, string dnOfParentContainer, string nameOfNewObject, string namingAttribute, string objectClassOfNewObject);
        void SetPropertyValues(DirectoryEntry dirEntry, string name, ICollection values);
        void SetPropertyValue(DirectoryEntry dirEntry, string name, object value);
        /// <summary>
        /// The strategy passes the negation of cannotChangePassword here, so true means the user
        /// may change the password.
        /// </summary>
        void SetChangePasswordRight(DirectoryEntry dirEntry, bool value);
        void DeleteTree(DirectoryEntry dirEntry);
        void CommitChanges(DirectoryEntry dirEntry);
    }
}
