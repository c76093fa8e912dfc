using System;

using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    public abstract class IdentifiedConfigurationObject<TypeOf> : ConfigurationObject<TypeOf> where TypeOf : IdentifiedConfigurationObject<TypeOf>, new()
    {
        /// <summary>
        /// Each new instance gets a fresh Guid.
        /// </summary>
        public IdentifiedConfigurationObject()
            : this(Guid.NewGuid())
        { }
        public IdentifiedConfigurationObject(Guid id)
        {
            this.id = id;
        }

        private Guid id;

        public Guid Id
        {
            get { return id; }
            protected set { id = value; }
        }

        public TypeOf CloneWithNewId(Guid newId)
        {
            // Whatever Id the XML copy carries is replaced below.
            TypeOf output = Clone();
            // The protected setter is reachable here because TypeOf derives from this class.
            output.Id = newId;
            return output;
        }

        public TypeOf CloneWithNewId()
        {
            return CloneWithNewId(Guid.NewGuid());
        }
    }
}
