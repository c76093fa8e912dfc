using System;
using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// An interface of a step in a workflow.
    /// </summary>
    public interface IQcWorkflowStep
    {
		#region common properties

		/// <summary>
		/// the step name.
		/// </summary>
		string Name { get; set; }

		/// <summary>
		/// the step ID.
		/// </summary>
		Guid Id { get; }

        /// <summary>
        /// the step index in the workflow
        /// </summary>
        int IndexInWorkflow { get; }

        /// <summary>
        /// the workflow ID
        /// </summary>
        Guid WorkflowId { get; }

	    /// <summary>
		/// the source conneciton
		/// </summary>
		IQcConnection SourceConnection { get; }

        /// <summary>
        /// the target conneciton
        /// </summary>
        IQcConnection TargetConnection { get; }

		/// <summary>
		/// the source connection Id
		/// </summary>
		Guid SourceConnectionId { get; set; }

        /// <summary>
        /// the target connection Id
        /// </summary>
        Guid TargetConnectionId { get; }

		/// <summary>
		/// the source object type
		/// </summary>
		string SourceObjectType { get; set; }

        /// <summary>
        /// the target object type
        /// </summary>
        string TargetObjectType { get; set; }

		/// <summary>
		/// Specifies if the step can be run on schedule by the workflow.
		/// </summary>
		bool RunBySchedule { get; set; }

		/// <summary>
		/// Specifies delta provessing for the source connection;
		///		if true, then the source connection must be a Message Queue connection
		/// </summary>
		bool SourceDeltaProcessing { get; set; }

		/// <summary>
		/// Specifies delta provessing for the target connection;
		///		if true, then the target connection must be a Message Queue connection
		/// </summary>
		bool TargetDeltaProcessing { get; set; }

		#endregion common properties

		#region defaults

		/// <summary>
		/// the default errors limit to stop the run at.
		/// </summary>
		int ErrorsLimit { get; set; }

		/// <summary>
		/// the default maximum objects to synchronize.
		/// </summary>
		int SynchronizedObjectsLimit { get; set; }

		/// <summary>
		/// the default percent limit of objects to synchronize limit to stop the run at.
		///		this comes into account when the limit is specified as percent of the total object count.
		/// </summary>
		int SynchronizedObjectsPercentLimit { get; set; }

        /// <summary>
        /// the workflow step extension handlers.
        /// </summary>
        WorkflowStepExtensionHandlers ExtensionHandlers { get; }

		#endregion defaults
	}
}
