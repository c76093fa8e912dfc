using Torritix.QuickConnect.UI.Tabs.SyncHistoryTab.ViewModels;
using Torritix.QuickConnect.UI.UICommon;

namespace Torritix.QuickConnect.UI.Tabs.SyncHistoryTab
{
    /// <summary>
    /// Dialog that picks a connection; its ConnectionSelectionDialogViewModel checks that the
    /// connection can be reached.
    /// </summary>
    public partial class ConnectionSelectionDialog : DialogPage
    {
        public ConnectionSelectionDialog()
        {
            InitializeComponent();
        }

        public override bool Validate()
        {
            var model = DataContext as ConnectionSelectionDialogViewModel;
            return model != null && model.Validate();
        }
    }
}
