using Torritix.QuickConnect.UI.UICommon;

namespace Torritix.QuickConnect.UI.Tabs.MappingTab
{
    /// <summary>
    /// Interaction logic for RunNowDialog.xaml
    /// </summary>
    public partial class RunNowDialog : DialogPage
    {
        public RunNowDialog()
        {
            // Loads the markup; this dialog has no code-behind logic.
            InitializeComponent();
        }
    }
}
