/*
 * A page in a workflow step dialog that shows the step's delta-import options. When the context
 * becomes a WorkflowStepData, the attribute text reflects MergeImportedAttributes. The CSV command
 * opens CSVDeltaDialog on the step, then refreshes the attribute text and the file path from the
 * step's SourceDeltaImportOptions. ConfigureCSV reads _data, so the context must already be a
 * WorkflowStepData.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Torritix.QuickConnect.UI.UICommon;
using Microsoft.Win32;
using CommonDialog = Torritix.QuickConnect.UnifiedConnectorModel.UI.CommonDialog;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using NLog;
using NLog.LayoutRenderers;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UI.DataContexts;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
    /// <summary>
    /// Interaction logic for OptionsPage.xaml
    /// </summary>
    public partial class OptionsPage : DialogPage
    {
        /// <summary>
        /// Null until the DataContext is a WorkflowStepData.
        /// </summary>
        WorkflowStepData _data;
        ICommand _configureCSVCommand;
        public ICommand ConfigureCSVCommand
        {
            get
            {
                if (_configureCSVCommand == null)
                {
                    _configureCSVCommand = new DelegateCommand<object>(o => ConfigureCSV());
                }

                return _configureCSVCommand;
            }
        }

        public OptionsPage()
        {
            InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(OptionsPage_DataContextChanged);
        }

        void OptionsPage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _data = this.DataContext as WorkflowStepData;
            if (_data == null)
                return;
            boxAttrValues.Text = !_data.Step.SourceDeltaImportOptions.MergeImportedAttributes ? 
                "File contains values of all attributes" : "File contains only modified attributes";
        }

        void ConfigureCSV()
        {
            CSVDeltaDialog dlg = new CSVDeltaDialog();
            // The dialog's result is ignored. Both text boxes are refreshed from the step's
            // options whether or not anything changed.
            CommonDialog.ShowDialog(dlg, _data.Step);
            boxAttrValues.Text = _data.Step.SourceDeltaImportOptions.MergeImportedAttributes ? 
                "This CSV-file contains values of modified attributes only" : "This CSV-file contains values of all attributes";
            // The file path box shows the step's ExplicitImportCookie.
            boxFilePath.Text = _data.Step.SourceDeltaImportOptions.ExplicitImportCookie;
        }
    }
}
