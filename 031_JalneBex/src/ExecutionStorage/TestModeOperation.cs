/*
 * A serializable record of one operation: an operation id, the ids of a workflow run and of a
 * workflow step run, and optional source and target object ids. The private fields carry
 * [DataMember], so the data contract serializer reads and writes the fields directly. The public
 * properties only pass values through, with no checks.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using JalneBex.Common.Operations;
using JalneBex.SyncHistory;

namespace JalneBex.ExecutionStorage
{
    [DataContract]
    public class TestModeOperation : OperationBase, IOperation
    {
        #region - Private Fields -

        [DataMember] private int operationId;
        [DataMember] private Int64 workflowRunId = 0;
        [DataMember] private Int64 workflowStepRunId = 0;
        /// <summary>
        /// Null is the default and means no source object id is set. targetObjectId below follows
        /// the same rule.
        /// </summary>
        [DataMember] private int? sourceObjectId = null;
        [DataMember] private int? targetObjectId = null;

        #endregion


        #region - Public Properties -

        public int OperationId
        {
            get { return operationId; }
            set { operationId = value; }
        }

        public Int64 WorkflowRunId
        {
            get { return workflowRunId; }
            set { workflowRunId = value; }
        }

        public Int64 WorkflowStepRunId
        {
            get { return workflowStepRunId; }
            set { workflowStepRunId = value; }
        }

        public int? SourceObjectId
        {
            get { return sourceObjectId; }
            set { sourceObjectId = value; }
        }

        public int? TargetObjectId
        {
            get { return targetObjectId; }
            set { targetObjectId = value; }
        }

        #endregion
    }
}
