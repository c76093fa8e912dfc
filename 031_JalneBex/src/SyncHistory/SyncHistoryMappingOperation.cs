/*
 * Holds a serializable history record of one mapping operation. It pairs the source and target
 * connection ids kept by the base class with the time, service and run ids under which the
 * operation ran. Only the private fields carry DataMember, so the data contract serializer writes
 * those fields and the properties just expose them. The record serves as both the operation and
 * its own result, and as a result it never reports a failure.
 */
#region Using Directives

using System;
using System.Runtime.Serialization;

using JalneBex.Common.Operations;

#endregion

namespace JalneBex.SyncHistory
{
    [DataContract]
    public class SyncHistoryMappingOperation : MappingOperationBase, IMappingOperation, ServiceModel.IMappingOperationResult
    {
        [DataMember]
        private long id;
        [DataMember]
        private DateTime operationTime;
        [DataMember]
        private Guid serviceId;
        [DataMember]
        private string serviceName;
        /// <summary>
        /// These three run ids stay 0 unless a caller sets them.
        /// </summary>
        [DataMember]
        private long workflowRunId = 0;
        [DataMember]
        private long workflowStepRunId = 0;
        [DataMember]
        private long mappingRunId = 0;

        /// <summary>
        /// Passes both connection ids straight to the base class; every field declared here starts
        /// at its default or initializer.
        /// </summary>
        public SyncHistoryMappingOperation(Guid asSourceConnectionId, Guid asTargetConnectionId)
            : base(asSourceConnectionId, asTargetConnectionId)
        {
        }

        #region IMappingOperation Members

        public IMappingOperation Operation
        {
            // Returns the same instance, so a caller holding the result reaches the operation
            // directly.
            get { return this; }
        }

        public DateTime OperationTime
        {
            get { return operationTime; }
            set { operationTime = value; }
        }

        public Guid ServiceId
        {
            get { return serviceId; }
            set { serviceId = value; }
        }

        public string ServiceName
        {
            get { return serviceName; }
            set { serviceName = value; }
        }

        public bool IsFailed
        {
            // Fixed at false, and ErrorMessage is fixed at null, so this type has no way to record
            // a failure.
            get { return false; }
        }

        public string ErrorMessage
        {
            get { return null;}
        }

        public long Id
        {
            get { return id; }
            set { id = value; }
        }

        public long WorkflowRunId
        {
            get { return workflowRunId; }
            set { workflowRunId = value; }
        }

        public long WorkflowStepRunId
        {
            get { return workflowStepRunId; }
            set { workflowStepRunId = value; }
        }

        public long MappingRunId
        {
            get { return mappingRunId; }
            set { mappingRunId = value; }
        }

        #endregion
    }
}
