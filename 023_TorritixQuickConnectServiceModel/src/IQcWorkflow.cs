using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Security;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
	/// <summary>
	/// An interface of a workflow.
	/// </summary>
	public interface IQcWorkflow
    {

		/// <summary>
		/// The workflow name.
		/// </summary>
		string Name { get; set; }

		/// <summary>
		/// The workflow ID.
		/// </summary>
		Guid Id { get; }

		/// <summary>
		/// The collection of steps
		/// </summary>
		IEnumerable<IQcWorkflowStep> Steps { get; }

		/// <summary>
		/// Workflow settings
		/// </summary>
		IQcScheduleSettings ScheduleSettings { get; }

		/// <summary>
		/// Creates a step configuration that is used for the adding the provision step to the workflow.
		///	The method SaveConfiguration of the workflow must be called to save the step configuration to the service.
		/// </summary>
		/// <returns>The provision step configuration object for user input.</returns>
		IQcProvisionWorkflowStep CreateProvisionWorkflowStep();

		/// <summary>
		/// Creates an Update step configuration that is used for the adding the provision step to the workflow.
		///	The method SaveConfiguration of the workflow must be called to save the step configuration to the service.
		/// </summary>
		/// <returns>The update step configuration object for user input.</returns>
		IQcUpdateWorkflowStep CreateUpdateWorkflowStep();

		/// <summary>
		/// Creates a Deprovision step configuration that is used for the adding the provision step to the workflow.
		///	The method SaveConfiguration of the workflow must be called to save the step configuration to the service.
		/// </summary>
		/// <returns>The Deprovision step configuration object for user input.</returns>
		IQcDeprovisionWorkflowStep CreateDeprovisionWorkflowStep();

		/// <summary>
		/// Deletes a workflow step from the workflow.
		/// </summary>
		/// <param name="stepIndex">The index of the step to delete.</param>
		void DeleteWorkflowStep(int stepIndex);

		/// <summary>
		/// Deletes a workflow step from the workflow.
		/// </summary>
		/// <param name="stepId">The ID of the step to delete.</param>
		void DeleteWorkflowStep(Guid stepId);

		/// <summary>
		/// Moves a workflow step to the specified position.
		/// </summary>
		/// <param name="stepIndex">The index of the step to move.</param>
		/// <param name="newStepIndex">The new index of the step.</param>
		void MoveStep(int stepIndex, int newStepIndex);

		/// <summary>
		/// Moves the workflow down one step without adjusting the step's mv values.
		/// </summary>
		/// <param name="stepIndex">the index of the step.</param>
		void MoveStepDown(int stepIndex);

		/// <summary>
		/// Moves the workflow up one step without adjusting the step's mv values.
		/// </summary>
		/// <param name="stepIndex">the index of the step.</param>
		void MoveStepUp(int stepIndex);

		/// <summary>
		/// Gets a step by its step Id
		/// </summary>
		/// <param name="stepId">the id of the step</param>
		/// <returns>a step</returns>
		IQcWorkflowStep GetStep(Guid stepId);

		/// <summary>
		/// Gets the step by index
		/// </summary>
		/// <param name="stepIndex">the index of the step in the workflow</param>
		/// <returns>a step</returns>
		IQcWorkflowStep GetStep(int stepIndex);

		/// <summary>
		/// Runs the workflow from the first step to the last with the pre-configured settings.
		/// </summary>
		long Run();

		/// <summary>
		/// Runs the workflow from the first step to the last with the specified steps.
		/// </summary>
		/// <param name="filter">A list of steps ids that shouldbe worked on. can be null or empty.</param>
		long Run(IList<Guid> filter);

		/// <summary>
		/// Runs the workflow from the first step to the last in the test mode with the pre-configured settings.
		/// </summary>
		long TestRun();

		/// <summary>
		/// Runs the workflow from the first step to the last with the specified steps in the test mode.
		/// </summary>
		/// <param name="filter">A list of steps ids that shouldbe worked on. can be null or empty.</param>
		long TestRun(IList<Guid> filter);

        /// <summary>
        /// Stops the workflow run at the earliest opportunity.
        /// </summary>
        /// <param name="runId">The workflow run ID.</param>
        void StopRun(long runId);

        /// <summary>
        /// Commits changes after a run
        /// </summary>
        /// <param name="runId">the run id</param>
        void CommitRun(long runId);

		/// <summary>
		/// Saves the configuration of the workflow including all the workflow steps.
		/// </summary>
		void SaveConfiguration();
	}
}
