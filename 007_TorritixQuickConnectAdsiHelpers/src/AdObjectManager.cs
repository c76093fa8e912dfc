using System.DirectoryServices;
using Torritix.QuickConnect.AdsiHelpers.Extensions;

namespace Torritix.QuickConnect.AdsiHelpers {
    /// <summary>Creates directory objects below a container.</summary>
    public static class AdObjectManager {
        /// <summary>
        /// Returns the new, not yet committed entry "namingAttribute=name" of the class under the parent;
        /// the caller sets its attributes, commits and disposes it.
        /// </summary>
        public static DirectoryEntry CreateDirectoryObject( BindingInfo bindingInfo, string dnOfParentContainer, string nameOfNewObject, string namingAttribute, string objectClassOfNewObject ) {
            using ( var parent = AdsiUtility.CreateDirectoryEntry( bindingInfo, dnOfParentContainer ) ) {
                return parent.AddChildEntry( AdParser.BuildRdnS( namingAttribute, nameOfNewObject ), objectClassOfNewObject );
            }
        }
    }
}
