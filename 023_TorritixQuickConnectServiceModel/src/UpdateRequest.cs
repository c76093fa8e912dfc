using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    using Torritix.QuickConnect.UnifiedConnectorModel;

    /// <summary>
    /// Represents a request that update the object or nested objects
    /// </summary>
    public class UpdateRequest : UpdateRequestBase, IModifyAttributesRequest, IMoveRequest, IRenameRequest
    {
        /// <summary>
        /// Only code in this assembly can create an UpdateRequest directly; the serializer relies
        /// on this to build instances while reading.
        /// </summary>
        internal UpdateRequest()
        {
        }

        /// <summary>
        /// This value drives RequestSerializer.WriteXml dispatch, so it must stay Update for the
        /// cast there to succeed.
        /// </summary>
        public override RequestType Type
        {
            get
            {
                return RequestType.Update;
            }
        }
    }
}
