using System.Windows;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.Tabs.MappingTab
{
    /// <summary>
    /// Interaction logic for RunNowDialog.xaml
    /// </summary>
    public partial class RunNowDialog : DialogPage
    {
        public RunNowDialog()
        {
            InitializeComponent();
            // The steps belong to a workflow run only (ShowDescription false).
            Loaded += (s, e) => stepsPanel.Visibility = ShowDescription ? Visibility.Collapsed : Visibility.Visible;
        }

        // A mapping run answers Ok (run) or No (quick run), a workflow run Run or QuickRun, as their callers read it.
        private void Run_Click(object sender, RoutedEventArgs e)
        {
            Close(ShowDescription ? CommonDialogResult.Ok : CommonDialogResult.Run);
        }

        private void QuickRun_Click(object sender, RoutedEventArgs e)
        {
            Close(ShowDescription ? CommonDialogResult.No : CommonDialogResult.QuickRun);
        }

        private void Close(CommonDialogResult result)
        {
            var viewModel = DataContext as ViewModelBase;
            var dialog = Window.GetWindow(this) as CommonDialog;
            if (dialog != null && (viewModel == null || viewModel.Validate()))
                dialog.Result = result;
        }
    }
}
