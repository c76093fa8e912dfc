/*
 * Creates a mapping operation between a source and a target connection, then sets its MappingType
 * to ManualMapping once the base constructor has stored the connection ids.
 */
namespace JalneBex.ExecutionStorage
{
    using System;
    using System.Runtime.Serialization;
    using JalneBex.Common.Operations;
    using JalneBex.SyncHistory;

    [DataContract]
    public class ManualMappingOperation : MappingOperationBase, IMappingOperation
    {
        public ManualMappingOperation(Guid asSourceConnectionId, Guid asTargetConnectionId)
            : base(asSourceConnectionId, asTargetConnectionId)
        {
            base.MappingType = QcMappingType.ManualMapping;
        }
    }
}
