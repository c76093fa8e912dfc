/*
 * Stores a serializable history record of one synchronization operation. It records when the
 * operation ran, under which service and workflow run, which objects it left behind and any error
 * it hit. The private fields carry DataMember, so serialization captures them, while IsFailed is
 * not stored but recomputed from the error message on each read. The record serves as both the
 * operation and its result by returning itself from Operation.
 */
#region Using Directives

using System;
using System.Runtime.Serialization;

using JalneBex.Common.Operations;

#endregion

namespace JalneBex.SyncHistory
{
    [DataContract]
    public class SyncHistoryOperation : OperationBase, IOperation, IOperationResult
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
        /// A null or empty value means success; any other text marks the record as failed through
        /// IsFailed.
        /// </summary>
        [DataMember]
        private string errorMessage;
        [DataMember]
        private long workflowRunId = 0;
        [DataMember]
        private long workflowStepRunId = 0;

        [DataMember]
        private long originalOperationId;

        [DataMember]
        private ConnectorModel.SystemEntry resultObject;

        [DataMember]
        private ConnectorModel.SystemEntry backSyncResultObject;

        /// <summary>
        /// Leaves every field at its default: ids are 0, times are DateTime.MinValue, and the name,
        /// error message and result objects are null until set.
        /// </summary>
        public SyncHistoryOperation()
        {
        }

        #region IOperation Members

        public IOperation Operation
        {
            // Returns the same instance, so the result and the operation are one object.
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
            // Derived on each read, so an empty string in ErrorMessage counts as no failure, the
            // same as null.
            get { return !string.IsNullOrEmpty(errorMessage); }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; }
        }

        public long Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>The id of the operation this one repeats, or 0.</summary>
        public long OriginalOperationId
        {
            get { return originalOperationId; }
            set { originalOperationId = value; }
        }

        /// <summary>The target object as the operation left it.</summary>
        public ConnectorModel.SystemEntry ResultObject
        {
            get { return resultObject; }
            set { resultObject = value; }
        }

        /// <summary>The source object as the back synchronization left it.</summary>
        public ConnectorModel.SystemEntry BackSyncResultObject
        {
            get { return backSyncResultObject; }
            set { backSyncResultObject = value; }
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

        #endregion
    }
}
