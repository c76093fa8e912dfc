using System.Windows.Controls;
using System.ServiceModel;
using System.Windows;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using NLog;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels
{
    /// <summary>
    /// Class used to store information on RunStep's selection for Run
    /// </summary>
    public class RunStepMetaData : Torritix.QuickConnect.UI.UICommon.MVVMCommon.Notifier
    {
        /// <summary>
        /// Flag indicating if this RunStep is selected
        /// 
        /// Following is the binding displaying the check boxes to indicate that a run step is 
        /// checked or unchecked
        /// </summary>
        public bool IsSelectedForRun
        {
            // Steps start selected for run by default.
            get
            {
                return _isSelectedForRun;
            }
            set
            {
                // The notice is raised on every set, even when the value has not changed.
                _isSelectedForRun = value;
                Notify("IsSelectedForRun");
            }
        }

        /// <summary>
        /// SourceStep that this MetaData belongs to
        /// </summary>
        public Torritix.QuickConnect.ServiceModel.Internal.WorkflowStep SourceStep { get; set; }

        /// <summary>
        /// Whether the mappings is configured for this run step or not.
        /// </summary>
        public bool IsMappingConfigured { get; set; }

        /// <summary>
        /// Maintains the state for each StepItem Run selection - true means selected, false means not
        /// </summary>
        public bool _isSelectedForRun = true;

        /// <summary>
        /// Default constructor for the RunStepMetaData
        /// </summary>
        public RunStepMetaData()
        {
        }

        /// <summary>
        /// Returns the Name of the WorkflowStep. Required for UI Display logic.
        /// If we do not overwrite the ToString() method it will return a instance name which is not accurate
        /// </summary>
        /// <returns>Name of the WorkflowStep</returns>
        public override string ToString()
        {
            // Throws if SourceStep has not been set, because the default constructor leaves it
            // null.
            return SourceStep.Name;
        }
    }
}
