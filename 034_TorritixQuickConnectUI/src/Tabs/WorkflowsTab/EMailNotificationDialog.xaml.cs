using Torritix.QuickConnect.UI.UICommon;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
    /// <summary>
    /// Dialog with a workflow's e-mail alerts; its data is an EmailNotificationDialogViewModel.
    /// </summary>
    public partial class EMailNotificationDialog : DialogPage
    {
        public EMailNotificationDialog()
        {
            InitializeComponent();
        }
    }
}
