/*
 * Records one mapping operation as a history entry. It combines the base mapping operation, built
 * from source and target connection ids, with the ids that tie it to a workflow run, a step run
 * and a mapping run. It acts as its own result: Operation returns the instance itself, and the
 * result reports no failure and no error message whatever the stored fields hold.
 */
using System;
using System.Runtime.Serialization;
using Torritix.QuickConnect.UnifiedConnectorModel;
using System.Diagnostics.Contracts;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    [DataContract]
    public class SyncHistoryMappingOperation : MappingOperationBase, IMappingOperation, IMappingOperationResult
    {
        public SyncHistoryMappingOperation(Guid asSourceConnectionId, Guid asTargetConnectionId) : 
            base(asSourceConnectionId, asTargetConnectionId)
        {
        }

        #region IMappingOperationResult Members

        /// <summary>
        /// Returns this, so the one record serves both as the operation and as its result.
        /// </summary>
        public IMappingOperation Operation
        {
            get { return this; }
        }

        #region Properties
        
        [DataMember]
        private long id;

        [DataMember]
        private long workflowRunId;

        [DataMember]
        private long workflowStepRunId;

        [DataMember]
        private long mappingRunId;

        [DataMember]
        private DateTime operationTime;

        [DataMember]
        private Guid serviceId;

        [DataMember]
        private string serviceName;

        public DateTime OperationTime { get { return operationTime; } set { operationTime = value; } }

        public Guid ServiceId { get { return serviceId; } set { serviceId = value; } }

        public string ServiceName { get { return serviceName; } set { serviceName = value; } }

		/// <summary>
		/// Fixed values: a stored mapping operation always reads as succeeded, with a null error
		/// message, because the class keeps no error field.
		/// </summary>
		public bool IsFailed { get { return false; } }

		public string ErrorMessage { get { return null; } }

		public long Id { get { return id; } set { id = value; } }
		public long WorkflowRunId { get { return workflowRunId; } set { workflowRunId = value; } }
		public long WorkflowStepRunId { get { return workflowStepRunId; } set { workflowStepRunId = value; } }
		public long MappingRunId { get { return mappingRunId; } set { mappingRunId = value; } }

        #endregion

        #endregion
    }
}
