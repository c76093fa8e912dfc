using Torritix.QuickConnect.UI.UICommon;

namespace Torritix.QuickConnect.UI.Tabs.ConnectionsTab
{
    /// <summary>
    /// Lists the connection's scope entries (a list of ScopeEntry) as the scope tab built them.
    /// </summary>
    public partial class EditScopeAdvancedDialog : DialogPage
    {
        public EditScopeAdvancedDialog()
        {
            InitializeComponent();
        }
    }
}
