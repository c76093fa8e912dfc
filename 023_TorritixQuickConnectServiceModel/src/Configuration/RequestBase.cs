using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel;

using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Every request gets a fresh identifier when created; the setter lets deserialization restore
    /// the saved one.
    /// </summary>
    public abstract class RequestBase: IRequest
    {
        public abstract RequestType Type { get; }

        private System.Guid requestId = System.Guid.NewGuid();

        public System.Guid RequestId
        {
            get { return requestId; }
            internal set { requestId = value; }
        }

        private string name;
        private string parentPath;
        /// <summary>
        /// The collections are created once and have no setters, so callers fill them in place and
        /// they are never null.
        /// </summary>
        private readonly IList<string> alternativeNames = new List<string>();
        private readonly QcAttributeNameCollection referenceAttributes = new QcAttributeNameCollection();
        private readonly List<NestedOperationsDescriptor> nestedOperations = new List<NestedOperationsDescriptor>();

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string ParentPath
        {
            get { return parentPath; }
            set { parentPath = value; }
        }

        public IList<string> AlternativeNames
        {
            get { return alternativeNames; }
        }

        public QcAttributeNameCollection UpdatedRefAttributes
        {
            get { return referenceAttributes; }
        }

        /// <summary>
        /// The operations on nested objects that the request leads to, one descriptor per kind.
        /// </summary>
        public List<NestedOperationsDescriptor> NestedOperations
        {
            get { return nestedOperations; }
        }
    }
}
