/*
 * View model for the user search tab with no state or behaviour of its own; it defines only a
 * static class logger and an empty constructor.
 */
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.Utils;
using NLog;

namespace Torritix.QuickConnect.UI.Tabs.FindUserTab.ViewModels
{
    /// <summary>
    /// User search view model.
    /// </summary>
    public class FindUserTabViewModel : ViewModelBase
    {
        #region Private Constants
        /// <summary>
        /// Static NLog logger named after this class.
        /// </summary>
        private static Logger _log = LogManager.GetCurrentClassLogger();

        #endregion

        #region Constructor
        public FindUserTabViewModel()
        {
       
        }
        #endregion

    }
}
