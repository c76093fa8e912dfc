/*
 * Gives the edit dialog what it needs to edit one workflow step. The header is the step's display
 * name and the title is fixed. The page has no content of its own: the dialog gets a template name
 * chosen by the step's sync settings type. Change tracking compares the step's XmlRepresentation
 * with a snapshot. SaveData takes the snapshot, and ApplyDataChange saves the step through
 * LocalConfiguration.Workflows and then takes a new snapshot. Because the snapshot starts empty,
 * DataIsChanged reports a change until SaveData runs, unless the XML is empty.
 */
namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
    using System.Windows;
    using System.Windows.Controls;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UI.DataContexts;
    using Torritix.QuickConnect.UI.UICommon;
    
    /// <summary>
    /// Interaction logic for WorkflowStepEditPage.xaml
    /// </summary>
    public partial class WorkflowStepEditPage : UserControl, IUpdateEditDialogFunctions
    {
        private WorkflowStepData _workflowStepData;

        private string _currentWorkflowStepData = string.Empty;

        internal WorkflowStepEditPage(WorkflowStepData data)
        {
            DataContext = _workflowStepData = data;
            InitializeComponent();
        }

        public string GetHeaderText()
        {
            return _workflowStepData.Step.DisplayName;
        }

        public string GetTitleText()
        {
            return "Provisioning Step Settings";
        }

        public DependencyObject GetContent()
        {
            // The dialog builds the view from the template named by GetTemplateName.
            return null;
        }

        public string GetTemplateName()
        {
            switch (_workflowStepData.Step.StepSyncSettings.Type)
            {
                case SyncSettingsType.Provision:
                    return "EditProvisionPageTemplate";
                case SyncSettingsType.Deprovision:
                    return "EditDeprovisionPageTemplate";
                case SyncSettingsType.Update:
                    return "EditUpdatePageTemplate";
            }

            // A sync settings type other than these three gets no template name.
            return null;
        }

        public object GetDataContext()
        {
            return _workflowStepData;
        }

        public void SaveData()
        {
            _currentWorkflowStepData = _workflowStepData.Step.XmlRepresentation;
        }

        public bool DataIsChanged()
        {
            return _currentWorkflowStepData != _workflowStepData.Step.XmlRepresentation;
        }

        public bool IsDataReady()
        {
            return true;
        }

        public void ApplyDataChange()
        {
            LocalConfiguration.Workflows.SaveWorkflowStep(_workflowStepData.Step);
            // A new snapshot makes DataIsChanged false until the next edit.
            SaveData();
        }

        /// <summary>
        /// Validate user input before closing dialog.
        /// </summary>
        /// <returns>True if data to be saved</returns>
        public bool ValidateData()
        {
            // The step's mapping-pair check alone decides whether the data can be saved.
            return _workflowStepData.ValidateStepMappingPair();
        }
    }
}
