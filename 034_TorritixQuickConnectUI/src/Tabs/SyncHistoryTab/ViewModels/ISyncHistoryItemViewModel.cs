using System.Windows.Media;
using System.Windows.Input;

namespace Torritix.QuickConnect.UI.Tabs.SyncHistoryTab.ViewModels {
    /// <summary>
    /// An interface implemented by the module on view models for sychronization history items.
    /// </summary>
    internal interface ISyncHistoryItemViewModel {
        /// <summary>
        /// Gets the UI automation it for the user interface element that represents the header link.
        /// </summary>
        string HeaderLinkAutomationId { get; }

        /// <summary>
        /// Gets the header of the synchronization history item.
        /// </summary>
        string Header { get; }

        /// <summary>
        /// Gets the description of the synchronization history item.
        /// </summary>
        string Description { get; }
        
        /// <summary>
        /// Gets the icon of the synchronization history item.
        /// </summary>
        ImageSource Icon { get; }
        
        /// <summary>
        /// Gets the handler of a user gesture that indicates the user has
        /// clicked the header of the synchornization history tem.
        /// </summary>
        ICommand HeaderClickCommand { get; }
    }
}
