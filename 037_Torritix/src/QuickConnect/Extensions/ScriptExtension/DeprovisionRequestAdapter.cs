/*
 * Presents a deprovision operation to the script as its modify-attributes collection plus the
 * read-only move target, new name and deprovision action. A missing modify request is replaced by
 * a fresh empty collection, so the dictionary members still work, but writes to them reach no
 * request.
 */
using Torritix.QuickConnect.Extensions.ScriptExtension;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Extensions.ScriptExtension
{
    /// <summary>
    /// This class provides a simple coll representation for PowerShell extension.
    /// </summary>
    public class DeprovisionRequestAdapter : AttributeModificationCollectionAdapter
    {
        private readonly IMoveRequest moveRequest;
        private readonly IRenameRequest renameRequest;
        private readonly DeprovisionAction deprovisionAction;

        public DeprovisionRequestAdapter(IModifyAttributesRequest modAttrRequest,
                                         IMoveRequest moveRequest,
                                         IRenameRequest renameRequest,
                                         DeprovisionAction deprovisionAction)
            : base(modAttrRequest == null ? new QcAttributeModificationCollection() : modAttrRequest.Attributes)
        {
            this.moveRequest = moveRequest;
            this.renameRequest = renameRequest;
            this.deprovisionAction = deprovisionAction;
        }
        /// <summary>
        /// This is null without a move request, and Name is likewise null without a rename request,
        /// so the script can test either one for null.
        /// </summary>
        public string ParentPath
        {
            get { return moveRequest == null ? null : moveRequest.ParentPath; }
        }

        public string Name
        {
            get { return renameRequest == null ? null : renameRequest.Name; }
        }
        public DeprovisionAction DeprovisionAction
        {
            get { return deprovisionAction; }
        }
    }

}
