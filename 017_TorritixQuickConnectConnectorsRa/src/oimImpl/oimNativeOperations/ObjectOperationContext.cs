using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl.oimNativeOperations
{
    /// <summary>
    /// What every native operation carries: the target object, the FullSync flag to set on the
    /// connection, and the attribute handlers that shape the request and the result.
    /// </summary>
    public abstract class ObjectOperationContext
    {
        private readonly AttributeHandlerCollection _handlers = new AttributeHandlerCollection();

        protected ObjectOperationContext(OimObjectId target, bool fullSync)
        {
            Target = target;
            FullSync = fullSync;
        }

        public OimObjectId Target { get; private set; }

        public bool FullSync { get; private set; }

        public AttributeHandlerCollection Handlers { get { return _handlers; } }
    }

    /// <summary>
    /// Reads one object by its id.
    /// </summary>
    public class GetObjectContext : ObjectOperationContext
    {
        private readonly QcAttributeNameCollection _attributes = new QcAttributeNameCollection();

        public GetObjectContext(OimObjectId target, bool fullSync) : base(target, fullSync) { }

        public QcAttributeNameCollection RequestedAttributes { get { return _attributes; } }

        /// <summary>When set, an object whose VI_Consistent is "D" is read as missing.</summary>
        public bool IgnoreDeletedObjects { get; set; }
    }
}
