/*
 * Exposes a create request's attributes through the dictionary members of
 * AttributesCollectionAdapter, plus its object type, parent path and name, read live from the
 * request.
 */
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Extensions.ScriptExtension
{
    /// <summary>
    /// This class provides a simple coll representation for PowerShell extension.
    /// </summary>
    public class ProvisionRequestAdapter: AttributesCollectionAdapter
    {
        private readonly ICreateRequest request;

        /// <summary>
        /// The request must be non-null, because the base call reads request.Attributes.
        /// </summary>
        public ProvisionRequestAdapter(ICreateRequest request) : base(request.Attributes)
        {
            this.request = request;
        }

        public string ObjectType
        {
            get { return request.ObjectType; }
        }

        public string ParentPath
        {
            get { return request.ParentPath; }
        }

        public string Name
        {
            get { return request.Name; }
        }
    }
}
