/*
 * Code-behind for the step handlers tab. Whenever its DataContext becomes a WorkflowStepData, it
 * builds a new WorkflowStepHandlersTabViewModel over that step's ExtensionHandlers and publishes
 * it through VM with a change notification. Any other DataContext, including null, leaves the
 * previous VM in place.
 */
namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab.EditStep
{
    using System.Windows;
    using Torritix.QuickConnect.ServiceModel;
    using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
    using Torritix.QuickConnect.UI.DataContexts;
    using Torritix.QuickConnect.UI.Tabs.WorkflowsTab.EditStep.ViewModels;
    using Torritix.QuickConnect.UnifiedConnectorModel.UI;

    public partial class WorkflowStepHandlersTab : AdvancedUserControl
    {
        private WorkflowStepHandlersTabViewModel _vm;

        public WorkflowStepHandlersTabViewModel VM
        {
            get { return _vm; }
            set { _vm = value; Notify("VM");}
        }

        public WorkflowStepHandlersTab()
        {
            InitializeComponent();
            DataContextChanged += EditHandleExtensionsTab_DataContextChanged;
        }

        private void EditHandleExtensionsTab_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var data = DataContext as WorkflowStepData;

            if (data != null)
                VM = new WorkflowStepHandlersTabViewModel(data.Step.ExtensionHandlers);
        }
    }
}
