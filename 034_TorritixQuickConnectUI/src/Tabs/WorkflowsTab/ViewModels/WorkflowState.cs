using System.Windows;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels {
    /// <summary>
    /// An enumeration of workflow states.
    /// </summary>
    public enum WorkflowState {
        /// <summary>
        /// The workflow is idle and in a state in which it can be run.
        /// </summary>
        Idle,

        /// <summary>
        /// The workflow is running.
        /// </summary>
        Running,

        /// <summary>
        /// The workflow is finished and is in a state ready to save.
        /// </summary>
        ReadyToCommit
    }
}
