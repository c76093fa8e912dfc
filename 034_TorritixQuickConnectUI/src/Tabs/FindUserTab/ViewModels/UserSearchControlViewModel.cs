using System;
using System.ComponentModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using System.Windows.Input;
using System.Windows.Data;
using NLog;

namespace Torritix.QuickConnect.UI.Tabs.FindUserTab.ViewModels
{
    /// <summary>
    /// Refreshes the default view of the configured connections whenever they change, so connection
    /// pickers reflect the current set.
    /// </summary>
    public class UserSearchControlViewModel : ViewModelBase
    {
        #region Private Constants
        private static Logger _log = LogManager.GetCurrentClassLogger();

        private PropertyObserver<ConfigurationManagers.ConnectionsManager> _connectionsObserver;

        #endregion

        #region Public Accessors
        public UserClickAction UserClickAction { get; set; }

        public Connection ConnectionFilter { get; set; }

        public string UserSearchFilter { get; set; }
        #endregion

        #region Constructor
        public UserSearchControlViewModel()
        {
            _connectionsObserver = new PropertyObserver<ConfigurationManagers.ConnectionsManager>(LocalConfiguration.Connections).
                RegisterHandler("Changed", c => { RefreshConnections(); });
        }
        #endregion

        #region Commands
        /// <summary>
        /// Searches for users in a selected system and shows them.
        /// </summary>
        private ICommand _searchUsersCommand;
        public ICommand SearchUsersCommand
        {
            get
            {
                // The field is never assigned, so each access creates a new command instance.
                return _searchUsersCommand ?? new DelegateCommand<object>(
                    o =>
                    {
                        DoSearch();

                    }, 
                    o => { return CanDoSearch(); });
            }
        }
        #endregion

        #region Private Methods
        private void RefreshConnections()
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(LocalConfiguration.Connections);
            if (view != null)
            {
                view.Refresh();
            }
        }

        public void DoSearch()
        {
        }

        /// <summary>
        /// Searching requires a non-empty filter text and a selected connection.
        /// </summary>
        public bool CanDoSearch()
        {
            return (!String.IsNullOrEmpty(this.UserSearchFilter) && ConnectionFilter != null);
        }
        #endregion
    }
}
