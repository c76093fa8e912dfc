/*
 * Exposes an update operation to the script as its attribute modifications, with optional move and
 * rename details. CommonParametersFactory uses it when neither a create request nor a deprovision
 * action is present.
 */
using Torritix.QuickConnect.Extensions.ScriptExtension;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Extensions.ScriptExtension
{
    /// <summary>
    /// This class provides a simple coll representation for PowerShell extension.
    /// </summary>
    public class UpdateRequestAdapter : AttributeModificationCollectionAdapter
    {
        private readonly IMoveRequest moveRequest;
        private readonly IRenameRequest renameRequest;

        /// <summary>
        /// A null modify request yields an empty collection that is not attached to any request, so
        /// script writes to it reach no request.
        /// </summary>
        public UpdateRequestAdapter(
            IModifyAttributesRequest modAttrRequest,
            IMoveRequest moveRequest,
            IRenameRequest renameRequest)
            : base(modAttrRequest == null ? new QcAttributeModificationCollection() : modAttrRequest.Attributes)
        {
            this.moveRequest = moveRequest;
            this.renameRequest = renameRequest;
        }

        public string ParentPath
        {
            get { return moveRequest == null ? null : moveRequest.ParentPath; }
        }

        public string Name
        {
            get { return renameRequest == null ? null : renameRequest.Name; }
        }
    }
}
