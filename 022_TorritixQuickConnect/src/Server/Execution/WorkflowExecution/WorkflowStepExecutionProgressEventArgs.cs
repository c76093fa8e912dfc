/*
 * Immutable event payload carrying a workflow step's status and the time reported for it, both set
 * once through the constructor.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;


namespace Torritix.QuickConnect.Server.Execution.WorkflowExecution
{
	internal class WorkflowStepExecutionProgressEventArgs : EventArgs
	{
		private readonly DateTime dateTime;
		private readonly WorkflowStepStatus status;


		public WorkflowStepExecutionProgressEventArgs(DateTime dateTime, WorkflowStepStatus status)
		{
			this.dateTime = dateTime;
			this.status = status;
		}

		public DateTime DateTime
		{
			get { return dateTime; }
		}

		public WorkflowStepStatus Status
		{
			get { return status; }
		}
	}
}
