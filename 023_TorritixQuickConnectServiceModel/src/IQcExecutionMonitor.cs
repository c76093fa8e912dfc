using System;
using System.ServiceModel;

namespace Torritix.QuickConnect.ServiceModel
{
	/// <summary>
	/// Implemented by an object that monitors the status of executing Workflows and Mappings.
	/// </summary>
	public interface IQcExecutionMonitor : IDisposable
	{
		/// <summary>
		/// Event handler to receive notifications of status changes during workflow processing.
		/// </summary>
		event EventHandler<QcWorkflowEventArgs> OnWorkflowStatusChanged;

		/// <summary>
		/// Event handler to receive notifications of status changes during mapping processing.
		/// </summary>
		event EventHandler<QcMappingEventArgs> OnMappingStatusChanged;
	}
}
