using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Torritix.QuickConnect.UnifiedConnectorModel;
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

        /// <summary>
        /// At most this many objects are read from the connected system per search.
        /// </summary>
        public const int MaxResults = 1000;

        private readonly ObservableCollection<SystemEntry> _foundUsers = new ObservableCollection<SystemEntry>();

        public ObservableCollection<SystemEntry> FoundUsers
        {
            get { return _foundUsers; }
        }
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

        /// <summary>
        /// Reads the user objects of the chosen connection and keeps those whose name or path
        /// contains the typed text (case ignored).
        /// </summary>
        public void DoSearch()
        {
            FoundUsers.Clear();
            using (var connector = LocalConfiguration.ConnectorsManager.GetConnector(ConnectionFilter))
            {
                connector.Connect(ConnectionFilter);
                var userClass = FindUserClass(connector.GetClassesCollection());
                if (userClass == null)
                {
                    return;
                }

                foreach (var entry in connector.Preview(userClass.Name, new List<string>(), MaxResults).Where(e => IsMatch(e, UserSearchFilter)))
                {
                    FoundUsers.Add(entry);
                }
            }
        }

        /// <summary>
        /// The class named "user", else the first whose name holds "user" or "person".
        /// </summary>
        public static ClassSchemaDefinition FindUserClass(IEnumerable<ClassSchemaDefinition> classes)
        {
            var list = (classes ?? Enumerable.Empty<ClassSchemaDefinition>()).ToList();
            return list.FirstOrDefault(c => string.Equals(c.Name, "user", StringComparison.OrdinalIgnoreCase))
                ?? list.FirstOrDefault(c => c.Name.IndexOf("user", StringComparison.OrdinalIgnoreCase) >= 0
                                            || c.Name.IndexOf("person", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        public static bool IsMatch(SystemEntry entry, string filter)
        {
            filter = (filter ?? string.Empty).Trim();
            return filter.Length > 0 && entry != null &&
                   ((entry.Name ?? string.Empty).IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0 ||
                    (entry.Path ?? string.Empty).IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0);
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
