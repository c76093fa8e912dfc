using Torritix.QuickConnect.UnifiedConnectorModel;

using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// ObjectType is written to XML even when null, unlike Name and ParentPath.
    /// </summary>
    public class ProvisionRequest : RequestBase, ICreateRequest, IRequest
    {
        internal ProvisionRequest() { }

        public override RequestType Type
        {
            get { return RequestType.Provision; }
        }

        private string objectType;

        public string ObjectType
        {
            get { return objectType; }
            set { objectType = value; }
        }

        private readonly QcAttributeCollection attributes = new QcAttributeCollection();

        public QcAttributeCollection Attributes
        {
            get { return attributes; }
        }
    }
}
