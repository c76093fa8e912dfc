using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// A request that changes an existing object: its attribute modifications come beside the
    /// name, path and nested operations every request holds.
    /// </summary>
    public abstract class UpdateRequestBase : RequestBase
    {
        private readonly QcAttributeModificationCollection attributes = new QcAttributeModificationCollection();

        /// <summary>
        /// The constructor is internal, so only types in this assembly can derive from this public
        /// class.
        /// </summary>
        internal UpdateRequestBase() { }

        public QcAttributeModificationCollection Attributes
        {
            get { return attributes; }
        }
    }
}
