/*
 * Enumerates three things to open: source and target connection pages and an options dialog.
 */
namespace Torritix.QuickConnect.UI.Tabs.PasswordSyncTab.ViewModels
{
    public enum PagesToOpen { SourceConnectionPage, TargetConnectionPage, PassSyncOptionsDialog };
}
