/*
 * Records one executed operation as a history entry that is also its own result. To the base
 * operation it adds the operation time, the service, links to a workflow run and step run, an
 * error message, result objects and the original operation id. Failure is derived from the error
 * message, and membership in a workflow step is derived from the step run id.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    [DataContract]
    public class SyncHistoryOperation : OperationBase, IOperationResult
    {
        #region IOperationResult Members

        /// <summary>
        /// Returns this instance, which is both the operation and its result.
        /// </summary>
        public IOperation Operation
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
        private DateTime operationTime;

        [DataMember]
        private Guid serviceId;

        [DataMember]
        private string serviceName;

        [DataMember]
        private string errorMessage;

        /// <summary>
        /// Both result objects stay null until assigned, and the back-sync result is held apart
        /// from the main result.
        /// </summary>
        [DataMember]
        private SystemEntry resultObject = null;

        [DataMember]
        private SystemEntry backSyncResultObject = null;

        [DataMember]
        private long originalOperationId;

        public DateTime OperationTime { get { return operationTime; } set { operationTime = value; } }

        public Guid ServiceId { get { return serviceId; } set { serviceId = value; } }

        public string ServiceName { get { return serviceName; } set { serviceName = value; } }

		/// <summary>
		/// An empty string counts as no error, the same as null.
		/// </summary>
		public bool IsFailed { get { return !string.IsNullOrEmpty(errorMessage); } }

		public string ErrorMessage { get { return errorMessage; } set { errorMessage = value; } }

		public SystemEntry ResultObject { get { return resultObject; } set { resultObject = value; } }

		public SystemEntry BackSyncResultObject { get { return backSyncResultObject; } set { backSyncResultObject = value; } }

		public long Id { get { return id; } set { id = value; } }

		public long WorkflowRunId { get { return workflowRunId; } set { workflowRunId = value; } }

		public long WorkflowStepRunId { get { return workflowStepRunId; } set { workflowStepRunId = value; } }

		/// <summary>
		/// A step run id of zero means the operation belongs to no workflow step. For example, 0
		/// gives false and 42 gives true.
		/// </summary>
		public bool IsWorkflowStepOperation { get { return workflowStepRunId != 0; } }

        public long OriginalOperationId { get { return originalOperationId; } set { originalOperationId = value; } }

        #endregion

        #endregion
    }
}
