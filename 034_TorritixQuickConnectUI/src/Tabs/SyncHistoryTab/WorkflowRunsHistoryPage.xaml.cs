using System.Windows.Controls;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.UICommon.Wizard;

namespace Torritix.QuickConnect.UI.Tabs.SyncHistoryTab
{
    /// <summary>
    ///     Page with run history for a specific workflow.
    /// </summary>
    public partial class WorkflowRunsHistoryPage
    {
        /// <summary>
        /// Only loads the XAML-defined content; the page holds no logic of its own.
        /// </summary>
        public WorkflowRunsHistoryPage()
        {
            InitializeComponent();
        }
    }
}
