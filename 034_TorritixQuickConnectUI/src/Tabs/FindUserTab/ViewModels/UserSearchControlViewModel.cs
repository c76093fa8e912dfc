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
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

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

        // the connection and class of the last search, which the found users belong to
        private Connection _searched;
        private string _userClassName;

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

        /// <summary>
        /// A found user chosen in the list (double click): what UserClickAction says.
        /// </summary>
        private ICommand _userClickCommand;
        public ICommand UserClickCommand
        {
            get { return _userClickCommand ?? (_userClickCommand = new DelegateCommand<SystemEntry>(OnUserClick, u => u != null)); }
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
                _searched = ConnectionFilter;
                _userClassName = userClass.Name;

                foreach (var entry in connector.Preview(userClass.Name, new List<string>(), MaxResults).Where(e => IsMatch(e, UserSearchFilter)))
                {
                    FoundUsers.Add(entry);
                }
            }
        }

        /// <summary>
        /// The workflow steps that take the object from its connection: the details show where each
        /// has mapped it (GetMappedObject); asked to, or at once for OpenMapDialog, each step runs
        /// with the object (RunWorkflowStepWithObject).
        /// </summary>
        public void OnUserClick(SystemEntry user)
        {
            var service = LocalConfiguration.QcServiceClient;
            var steps = StepsTakingObject(LocalConfiguration.Workflows.SelectMany(w => w.Steps), _searched.Id, _userClassName).ToList();
            if (steps.Count == 0)
            {
                QCMessageBox.Show(string.Empty, "No workflow step takes this object from its connection.", InformationWindowType.Information);
                return;
            }

            var details = string.Join(Environment.NewLine, steps.Select(s => UserClickAction == UserClickAction.OpenDetailsDialog
                ? DescribeMapping(s, service.GetMappedObject(s.LinkedConnectionsPairId, s.LinkedObjectTypesPairId, user, _searched.Id))
                : s.DisplayName));
            if (QCMessageBox.Show(details, string.Format("Run these steps with {0} now?", user.Name), InformationWindowType.ConfirmationWindow) != true)
            {
                return;
            }

            try
            {
                foreach (var step in steps)
                {
                    service.RunWorkflowStepWithObject(step.WorkflowId, step.Id, user);
                }
            }
            catch (Exception ex)
            {
                QCMessageBox.Show(ex, "Cannot run the step with the object");
            }
        }

        public static IEnumerable<WorkflowStep> StepsTakingObject(IEnumerable<WorkflowStep> steps, Guid connectionId, string objectType)
        {
            return steps.Where(s => s.SourceConnectionId == connectionId && string.Equals(s.SourceObjectType, objectType, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// One line of the details: the step and the object it has mapped the user to, if any.
        /// </summary>
        public static string DescribeMapping(WorkflowStep step, SystemEntry mapped)
        {
            return string.Format("{0}: {1}", step.DisplayName, mapped == null ? "not mapped" : mapped.Path);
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
