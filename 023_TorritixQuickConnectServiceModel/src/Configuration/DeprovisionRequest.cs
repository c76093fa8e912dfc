using Torritix.QuickConnect.UnifiedConnectorModel;

using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Constructor is internal so instances come only from the factories or the serializer.
    /// </summary>
    public class DeprovisionRequest: UpdateRequestBase, IModifyAttributesRequest, IMoveRequest, IRenameRequest, IRequest
    {
        internal DeprovisionRequest(){}

        private DeprovisionAction deprovisionActionType;

        public DeprovisionAction DeprovisionActionType
        {
            get { return deprovisionActionType; }
            set { deprovisionActionType = value; }
        }

        public override RequestType Type
        {
            get { return RequestType.Deprovision; }
        }
    }
}
