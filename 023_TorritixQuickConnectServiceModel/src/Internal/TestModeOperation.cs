using System;
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Defines test mode entries to be passed to QcServiceOperation to determine progress.
    /// </summary>
    [DataContract]
    public class TestModeOperation : OperationBase, IOperation
    {
        /// <summary>
        /// OperationId.
        /// </summary>
        [DataMember]
        private Int32 operationId;

        /// <summary>
        /// WorkflowRunID for the operation.
        /// </summary>
        [DataMember]
        private Int64 workflowRunId;

        /// <summary>
        /// WorkflowStepRunId for the operation.
        /// </summary>
        [DataMember]
        private Int64 workflowStepRunId;

        /// <summary>
        /// For AD objects provides objectID assigned in the database.
        /// </summary>
        [DataMember]
        private Nullable<Int32> sourceObjectId = null;

        /// <summary>
        /// For AD objects provides objectID assigned in the database.
        /// </summary>
        [DataMember]
        private Nullable<Int32> targetObjectId = null;

        /// <summary>
        /// Get/Set OperationId.
        /// </summary>
        public Int32 OperationId
        {
            // These are plain get and set accessors over serialized fields, with no validation.
            get { return operationId; }
            set { operationId = value; }
        }

        /// <summary>
        /// Get/Set WorkflowRunId.
        /// </summary>
        public Int64 WorkflowRunId
        {
            get { return workflowRunId;  }
            set { workflowRunId = value; }
        }

        /// <summary>
        /// Get/Set WorkflowStepRunId.
        /// </summary>
        public Int64 WorkflowStepRunId
        {
            get { return workflowStepRunId;  }
            set { workflowStepRunId = value; }
        }

        /// <summary>
        /// For AD objects provides objectID assigned in the database.
        /// </summary>
        public Nullable<Int32> SourceObjectId
        {
            // Null is allowed and is the default.
            get { return sourceObjectId; }
            set { sourceObjectId = value; }
        }

        /// <summary>
        /// For AD objects provides objectID assigned in the database.
        /// </summary>
        public Nullable<Int32> TargetObjectId
        {
            get { return targetObjectId; }
            set { targetObjectId = value; }
        }

        /// <summary>
        /// The fields keep their defaults here: the IDs are zero and the object IDs are null, until
        /// the setters are used.
        /// </summary>
        public TestModeOperation()
        {}
    }
}
