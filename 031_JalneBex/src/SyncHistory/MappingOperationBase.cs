/*
 * Records one mapping between a source and a target connection: their ids, the SystemEntry on each
 * side and the mapping type. The ids are fixed at construction, while the entries and the type are
 * set later through properties. Object returns a nested accessor that finds the entry for a
 * connection id by comparing it with the two stored ids. The accessor reads the parent's fields on
 * each call, so later changes to SourceObject or TargetObject show through.
 */
using System;
using System.Runtime.Serialization;

using JalneBex.Common.Collections;
using JalneBex.Common.Cryptography;
using JalneBex.Common.Operations;
using JalneBex.ConnectorModel;
using JalneBex.ServiceModel;

namespace JalneBex.SyncHistory
{
    [DataContract]
    public class MappingOperationBase : IMappingOperation
    {
        [DataMember]
        private SystemEntry sourceSystemEntry;

        [DataMember]
        private SystemEntry targetSystemEntry;

        [DataMember]
        private readonly Guid sourceConnectionId;

        [DataMember]
        private readonly Guid targetConnectionId;

        [DataMember]
        private QcMappingType mappingType = QcMappingType.Unknown;

        /// <summary>
        /// Not a data member, so after deserialization it is null and Object creates a new accessor
        /// on first use.
        /// </summary>
        private ISystemEntryAccessor systemEntryAccessor = null;

        public MappingOperationBase(Guid asSourceConnectionId, Guid asTargetConnectionId)
        {
            sourceConnectionId = asSourceConnectionId;
            targetConnectionId = asTargetConnectionId;
        }

        public Guid Connection1Id
        {
            get { return sourceConnectionId; }
        }

        public Guid Connection2Id
        {
            get { return targetConnectionId; }
        }

        public ISystemEntryAccessor Object
        {
            get
            {
                if (systemEntryAccessor == null)
                {
                    systemEntryAccessor = new SystemEntryAccessor(this);
                }
                return systemEntryAccessor;
            }
        }

        public QcMappingType MappingType
        {
            get { return mappingType; }
            set { mappingType = value; }
        }

        public SystemEntry SourceObject
        {
            get { return sourceSystemEntry; }
            set { sourceSystemEntry = value; }
        }

        public SystemEntry TargetObject
        {
            get { return targetSystemEntry; }
            set { targetSystemEntry = value; }
        }

       
        private class SystemEntryAccessor : ISystemEntryAccessor
        {
            private readonly MappingOperationBase parent;
            public SystemEntryAccessor(MappingOperationBase parent)
            {
                this.parent = parent;
            }

            public SystemEntry this[Guid connectionId]
            {
                get
                {
                    // The source is checked first, so when both ids are equal the source entry is
                    // returned; an id matching neither throws, for example Guid.Empty when neither
                    // side uses it.
                    if (object.Equals(parent.sourceConnectionId, connectionId))
                    {
                        return parent.sourceSystemEntry;
                    }
                    if (object.Equals(parent.targetConnectionId, connectionId))
                    {
                        return parent.targetSystemEntry;
                    }
                    throw new ArgumentOutOfRangeException("connectionId");
                }
            }
        }
        
    }

}
