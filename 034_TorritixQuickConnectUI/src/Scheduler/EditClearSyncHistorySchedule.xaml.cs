/*
 * Code-behind for a DialogPage; everything it shows comes from the XAML that the constructor
 * loads.
 */
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.UI.Scheduler
{
    /// <summary>
    /// Interaction logic for EditClearSyncHistorySchedule.xaml
    /// </summary>
    public partial class EditClearSyncHistorySchedule : DialogPage
    {
        public EditClearSyncHistorySchedule()
        {
            // Must run before any named XAML element is used.
            InitializeComponent();
        }
    }
}
