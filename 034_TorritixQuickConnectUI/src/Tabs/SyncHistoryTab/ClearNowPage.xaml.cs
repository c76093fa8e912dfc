/*
 * Confirmation step for clearing sync history: Validate reads the ClearSyncHistorySettings from
 * the DataContext and asks the user a yes/no question matching the chosen mode. The page passes
 * validation only on an explicit yes.
 */
using System.Windows.Controls;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.Tabs.SyncHistoryTab
{
    /// <summary>
    ///     Dialog page for clearing entire sync history or entries older than X days
    /// </summary>
    public partial class ClearNowPage
    {
        static readonly NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();

        public ClearNowPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DataContext must be a ClearSyncHistorySettings; otherwise the as-cast yields null and
        /// reading Type throws.
        /// </summary>
        public override bool Validate()
        {
            var settings = DataContext as ClearSyncHistorySettings;
            if (settings.Type == ClearSyncHistorySettingsType.AllRecords)
            {
                var result = QCMessageBox.Show("Are you sure you want to delete all entries from sync history?", "Clean up entire sync history?", InformationWindowType.Question);
                // A null result, for example a box closed without a choice, becomes false, so only
                // an explicit true confirms.
                return result.GetValueOrDefault() && result.HasValue;
            }
            else if (settings.Type == ClearSyncHistorySettingsType.OlderThanDays)
            {
                var result = QCMessageBox.Show(string.Format("Are you sure you want to delete the sync history entries that are older than {0} days?", settings.OlderThanDays),
                   "Clean up specified sync history entries?", InformationWindowType.Question);
                return result.GetValueOrDefault() && result.HasValue;
            }
            else
            {
                // Any other enum value throws instead of returning false.
                throw new System.InvalidOperationException(string.Format("Unknoun ClearSyncHistorySettingsType: {0}", settings.Type));
            }
        }
    }
}
