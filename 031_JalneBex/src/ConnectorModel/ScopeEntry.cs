using System.Runtime.Serialization;

namespace JalneBex.ConnectorModel
{
    /// <summary>
    /// A container of an import scope and how far below it the import reaches.
    /// </summary>
    [DataContract]
    public class ScopeEntry
    {
        [DataMember]
        private readonly ContainerEntry container;

        [DataMember]
        private readonly ScopeEntryType type;

        public ScopeEntry(ContainerEntry container, ScopeEntryType type)
        {
            this.container = container;
            this.type = type;
        }

        public ContainerEntry Container
        {
            get { return container; }
        }

        public ScopeEntryType Type
        {
            get { return type; }
        }
    }
}
