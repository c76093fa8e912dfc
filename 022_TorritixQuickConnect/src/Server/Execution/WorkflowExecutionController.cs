/*
 * Runs workflows through the shared execution controller base by creating a WorkflowExecutor for
 * each run context, and re-raises the executor's progress, operation and mapping-operation events
 * as this controller's own events. Handlers are attached in OnPreExecute and detached in
 * OnPostExecute, so events reach subscribers only while the base class runs the executor.
 */
using System;
using Torritix.QuickConnect.Server.Execution.WorkflowExecution;
using Torritix.QuickConnect.ServerCommon.Properties;

using NLog;

namespace Torritix.QuickConnect.Server.Execution
{
	internal class WorkflowExecutionController : ExecutionControllerBase<WorkflowExecutor, IWorkflowRunContext>
	{
		private static readonly Logger log = LogManager.GetCurrentClassLogger();

		public event EventHandler<WorkflowExecutionProgressEventArgs> WorkflowsExecutionProgress;
		public event EventHandler<WorkflowOperationEventArgs> WorkflowsOperations;
		public event EventHandler<WorkflowMappingOperationEventArgs> WorkflowsMappingOperations;

		#region ExecutionControllerBase overrides

		protected override WorkflowExecutor CreateExecutor(IWorkflowRunContext runContext)
		{
			return new WorkflowExecutor(runContext);
		}

		protected override Guid GetExecutedItemId(WorkflowExecutor executor)
		{
			// The workflow configuration id serves as the executed item id, and its Name is used
			// in the already-running message.
			return executor.WorkflowConfig.Id;
		}

		protected override long GetRunId(WorkflowExecutor executor)
		{
			return executor.RunId;
		}

		protected override string GetAlreadyRunningStringError(WorkflowExecutor executor)
		{
			return string.Format(ErrorStrings.WorkflowAlreadyExecuting, executor.WorkflowConfig.Name);
		}

		protected override void OnPreExecute(WorkflowExecutor executor)
		{
			// Subscriptions are made before the base pre-execute step runs.
			executor.ExecutionProgress += this.Workflow_ExecutionProgress;
			executor.NewOperation += Workflow_NewOperation;
			executor.NewMappingOperation += this.Workflow_NewMappingOperation;
			base.OnPreExecute(executor);
		}

		protected override void OnPostExecute(WorkflowExecutor executor)
		{
			executor.ExecutionProgress -= this.Workflow_ExecutionProgress;
			executor.NewOperation -= Workflow_NewOperation;
			executor.NewMappingOperation -= this.Workflow_NewMappingOperation;
			base.OnPostExecute(executor);
		}

		#endregion

		/// <summary>
		/// Each subscriber is invoked on its own, so a throwing handler is logged as a warning and
		/// the remaining handlers still receive the event. The handler arrives as an argument, so
		/// this dispatch is not affected if the invocation list changes during it.
		/// </summary>
		void SendEvent<TEventArgs>(EventHandler<TEventArgs> handler, TEventArgs args)
			where TEventArgs : EventArgs
		{
			if (handler != null)
			{
				Delegate[] delegates = handler.GetInvocationList();
				foreach (Delegate @delegate in delegates)
				{
					try
					{
						EventHandler<TEventArgs> eventHandler = (EventHandler<TEventArgs>)@delegate;
						eventHandler(this, args);
					}
					catch (Exception ex)
					{
						log.WarnException("Call of the event handler failed!", ex);
					}
				}
			}
		}

		private void Workflow_ExecutionProgress(object sender, WorkflowExecutionProgressEventArgs eventArgs)
		{
			// The event field is read at the time of the call; with no subscribers it is null and
			// SendEvent does nothing.
			this.SendEvent(WorkflowsExecutionProgress, eventArgs);
		}

		private void Workflow_NewOperation(object sender, WorkflowOperationEventArgs eventArgs)
		{
			this.SendEvent(WorkflowsOperations, eventArgs);
		}

		private void Workflow_NewMappingOperation(object sender, WorkflowMappingOperationEventArgs eventArgs)
		{
			this.SendEvent(WorkflowsMappingOperations, eventArgs);
		}
	}
}
