/*
 * Holds the administration UI's shared state in static fields: the service clients, the item
 * managers built on the main service client, the list of installed connectors and a cache of
 * connector icons. InitializeClients must run first, because it creates the clients and then has
 * each manager load its items through them. Most of the remaining methods pass calls straight to
 * the service clients. The connector UI methods look up a connector's configuration, load its UI
 * assembly from the connector folder and ask the resulting ConnectorUI for icons and pages. Close
 * shuts the clients down one by one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Media;
using System.IO;
using System.Reflection;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using IQcService = Torritix.QuickConnect.ServiceModel.Internal.IQcService;
using Torritix.QuickConnect.UI.ConfigurationManagers;
using Torritix.QuickConnect.UI.Scheduler;
using Torritix.QuickConnect.UI.Tabs.ConnectionsTab;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Store data in memory of Administration application.
    /// </summary>
    public static class LocalConfiguration
    {
        private static readonly NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();

        private static QcServiceMonitorClient _monitorClient;
        private static QcServiceConfigurationClient _qcServiceConfigClient;
        private static IQcService _qcServiceClient;
        private static IQcConnectorsEnumeratorService _qcConnectorsEnumeratorServiceClient;
        private static QcSyncHistoryClient _syncHistoryClient;
        private static QcServiceMonitorCallback _monitorCallback;

        /// <summary>
        /// Keys ignore case. Small icons are stored under the connector id plus the suffix "small",
        /// so "abc" and "abcsmall" hold the large and small icon of the same connector.
        /// </summary>
        private static Dictionary<string, ImageSource> _cachedConnectorIcons = new Dictionary<string, ImageSource>(StringComparer.OrdinalIgnoreCase);

        private static WorkflowsManager _workflows;
        private static ConnectionsManager _connections;
        private static LinkedPairsManager _linkedPairs;
        private static MailConfigurationsManager _mailConfigurations;
        /// <summary>
        /// Created eagerly with a default implementation so the property never returns null before
        /// InitializeConnectorsManager replaces it.
        /// </summary>
        private static IConnectorsManager _connectorsManager = new ConnectorsManager();
        private static ScheduleManager _schedulingManager = null;

        /// <summary>
        /// One collection instance lives for the whole process, and LoadConnectorConfigs refills it
        /// in place. Anything bound to ConnectorConfigs therefore keeps seeing the current list
        /// without having to rebind.
        /// </summary>
        private static ObservableCollection<QcConnectorInfo> _connectorConfigs = new ObservableCollection<QcConnectorInfo>();
        private static QcExtensionsManager _extensionsManager = new QcExtensionsManager(); 

        #region Properties

        public static IQcServiceConfiguration QcServiceConfigClient
        {
            get { return _qcServiceConfigClient; }
        }

        public static IQcService QcServiceClient
        {
            get { return _qcServiceClient; }
        }

        public static IQcConnectorsEnumeratorService QcConnectorsEnumeratorServiceClient
        {
            get { return _qcConnectorsEnumeratorServiceClient; }
        }

        public static IQcSyncHistory SyncHistory
        {
            get { return _syncHistoryClient; }
        }

        public static IConnectorsManager ConnectorsManager
        {
            get { return _connectorsManager; }
        }

        public static QcServiceMonitorCallback Callback
        {
            get { return _monitorCallback; }
        }

        public static ScheduleManager SchedulingManager
        {
            get { return _schedulingManager; }
        }

        public static WorkflowsManager Workflows
        {
            get { return _workflows; }
        }

        public static ConnectionsManager Connections
        {
            get { return _connections; }
        }

        public static LinkedPairsManager LinkedPairs
        {
            get { return _linkedPairs; }
        }

        public static MailConfigurationsManager MailConfigurations
        {
            get { return _mailConfigurations; }
        }

        public static ObservableCollection<QcConnectorInfo> ConnectorConfigs
        {
            get { return _connectorConfigs; }
        }

        public static QcExtensionsManager ExtensionsManager
        {
            get { return _extensionsManager; }
        }

        #endregion 

        public static void InitializeClients()
        {
            _log.Debug("Initialization started");

            // The callback has to exist before CreateQcServiceClients runs, because that method
            // passes _monitorCallback into the monitor client. Reversing these two calls would
            // hand the monitor client a null callback.
            InitializeMonitor();
            CreateQcServiceClients();

            // This must be done after required clients are created!
            InitializeWorkflows(_qcServiceClient);
            InitializeConnections(_qcServiceClient);
            InitializeLinkedPairs(_qcServiceClient);
            InitializeMailConfigurations(_qcServiceClient);
            LoadConnectorConfigs();
            
            // The schedule manager reads and saves through the same main service client as the
            // other managers. Its LoadItems must run before any schedule dialog is opened.
            _schedulingManager = new ScheduleManager(_qcServiceClient);
            _schedulingManager.LoadItems();

            _log.Debug("Initialization success");
        }

        public static void InitializeWorkflows(IQcService service)
        {
            _workflows = new WorkflowsManager(service);
            _workflows.LoadItems();
        }

        public static void InitializeConnections(IQcService service)
        {
            _connections = new ConnectionsManager(service);
            _connections.LoadItems();
        }

        public static void InitializeLinkedPairs(IQcService service)
        {
            _linkedPairs = new LinkedPairsManager(service);
            _linkedPairs.LoadItems();
        }

        public static void InitializeMailConfigurations(IQcService service)
        {
            _mailConfigurations = new MailConfigurationsManager(service);
            _mailConfigurations.LoadItems();
        }

        /// <summary>
        /// Replaces the default connectors manager, and InitializeQCServiceClient below replaces
        /// the main client. Neither rebuilds the managers that were created with the earlier
        /// instance.
        /// </summary>
        public static void InitializeConnectorsManager(IConnectorsManager connectorsManager)
        {
            _connectorsManager = connectorsManager;
        }

        public static void InitializeQCServiceClient(IQcService service)
        {
            _qcServiceClient = service;
        }

        public static void InitializeMonitor()
        {
            _monitorCallback = new QcServiceMonitorCallback();
        }

        /// <summary>
        /// CloseQcServiceClient skips null clients and swallows close failures, so a faulted client
        /// cannot stop the later ones from closing. If the main client does not implement
        /// ICommunicationObject, the cast yields null and that client is skipped.
        /// </summary>
        public static void Close()
        {
            CloseQcServiceClient(_qcServiceConfigClient);
            CloseQcServiceClient(_qcServiceClient as ICommunicationObject);
            CloseQcServiceClient(_syncHistoryClient);
            CloseQcServiceClient(_monitorClient);
        }

        public static void StartMonitoring()
        {
            // Has no null or state check, unlike StopMonitoring. It needs InitializeClients to
            // have created _monitorClient first.
            _monitorClient.StartMonitoring();
        }

        public static void StopMonitoring()
        {
            // Stopping is only attempted on an open channel, so calling this before initialization
            // or after Close does nothing.
            if (_monitorClient != null && _monitorClient.State == CommunicationState.Opened)
            {
                _monitorClient.StopMonitoring();
            }
        }

        public static QcConnectorInfo GetConnector(string id)
        {
            // Compares ids with an exact, case-sensitive ==, while the icon cache ignores case.
            // Returns null when no connector has the id.
            return _connectorConfigs.FirstOrDefault(conf => conf.Id == id);
        }

        public static LinkedConnectionsPair GetLinkedConnectionsPair(Guid id)
        {
            return _qcServiceClient.GetLinkedConnectionsPairById(id);
        }

        public static LinkedConnectionsPair[] GetLinkedConnectionsPairs()
        {
            return QcServiceClient.EnumerateLinkedConnectionsPairs();
        }

        public static Dictionary<Guid, PasswordSynchronizationRule> GetPasswordSynchronizationRules()
        {
            return QcServiceClient.GetPasswordSynchronizationRules();
        }

        public static ServiceInstanceInfo[] GetServiceInstances()
        {
            return QcServiceConfigClient.EnumerateServiceInstances();
        }

        public static ServiceLoggingConfigurationInfo GetServiceConfigurationInfo()
        {
            return _qcServiceConfigClient.GetServiceConfigurationInfo();
        }

        public static void SaveServiceConfigurationInfo(ServiceLoggingConfigurationInfo config)
        {
            _qcServiceConfigClient.SaveServiceConfigurationInfo(config);
        }

        public static void SaveLinkedConnectionsPair(LinkedConnectionsPair pair)
        {
            _qcServiceClient.SaveLinkedConnectionsPair(pair);
        }

        /// <summary>
        /// Loads the parent connections pair fresh from the service, puts this object types pair
        /// into its list and saves the whole parent pair back. If the parent pair is not found,
        /// nothing is saved and no error is raised.
        /// </summary>
        public static void SaveObjectTypesPair(LinkedObjectTypesPair pair)
        {
            var linkedConnectionsPair = GetLinkedConnectionsPair(pair.LinkedConnectionsPairId);
            if (linkedConnectionsPair != null)
            {
                // LinkedObjectTypePairs is looked up by the pair's Id. A matching entry is swapped
                // out at the same position, so if the old entry sat at index 2, the new one is
                // inserted at index 2 and the list order is kept. A new pair is appended at the
                // end.
                if (linkedConnectionsPair.LinkedObjectTypePairs.Contains(pair.Id))
                {
                    // replace existing pair with same id
                    var index = linkedConnectionsPair.LinkedObjectTypePairs.IndexOf(linkedConnectionsPair.LinkedObjectTypePairs[pair.Id]);
                    linkedConnectionsPair.LinkedObjectTypePairs.RemoveAt(index);
                    linkedConnectionsPair.LinkedObjectTypePairs.Insert(index, pair);
                }
                else
                {
                    linkedConnectionsPair.LinkedObjectTypePairs.Add(pair);
                }

                _qcServiceClient.SaveLinkedConnectionsPair(linkedConnectionsPair);
            }
        }

        public static void SavePasswordSynchronizationRule(PasswordSynchronizationRule rule)
        {
            _qcServiceClient.SavePasswordSynchronizationRule(rule);
        }

        public static void DeleteLinkedConnectionsPair(Guid pairId)
        {
            _qcServiceClient.DeleteLinkedConnectionsPair(pairId);
        }

        public static void DeletePasswordSynchronizationRule(Guid ruleId)
        {
            _qcServiceClient.DeletePasswordSynchronizationRule(ruleId);
        }

        // run related routines
        public static long StartWorkflowRun(Workflow workflow, System.Collections.Generic.IList<Guid> stepsFilter, bool commitChanges)
        {
            return _qcServiceClient.StartWorkflowRun(workflow.Id, stepsFilter, commitChanges);
        }

        public static long StartWorkflowQuickRun(Workflow workflow, System.Collections.Generic.IList<Guid> stepsFilter, bool commitChanges)
        {
            return _qcServiceClient.StartWorkflowQuickRun(workflow.Id, stepsFilter, commitChanges);
        }

        public static void CommitWorkflowRun(long runId)
        {
            _qcServiceClient.CommitWorkflowRun(runId);
        }

        public static void StopWorkflowRun(long runId)
        {
            _qcServiceClient.StopWorkflowRun(runId);
        }

        public static long StartMappingRun(Guid connectionsPairId, Guid typesPairId)
        {
            // The third argument is always false here, whereas the workflow run methods pass the
            // caller's commitChanges.
            return _qcServiceClient.StartMappingRun(connectionsPairId, typesPairId, false);
        }

        public static long StartQuickMappingRun(Guid connectionsPairId, Guid typesPairId)
        {
            return _qcServiceClient.StartQuickMappingRun(connectionsPairId, typesPairId, false);
        }

        public static long StartUnmappingRun(Guid connectionsPairId, Guid typesPairId)
        {
            return _qcServiceClient.StartUnmappingRun(connectionsPairId, typesPairId);
        }

        public static void CommitMappingRun(long runId)
        {
            _qcServiceClient.CommitMappingRun(runId);
        }

        public static void StopMappingRun(long runId)
        {
            _qcServiceClient.StopMappingRun(runId);
        }

        public static ImageSource GetIconSourceForConnector(string connectorId)
        {
            return GetIconSourceForConnector(connectorId, false);
        }

        /// <summary>
        /// On a cache miss this loads the connector's page manager, which may mean loading its
        /// assembly, and stores the returned icon. A null icon is cached too and returned on later
        /// calls without asking the page manager again.
        /// </summary>
        public static ImageSource GetIconSourceForConnector(string connectorId, bool isSmall)
        {
            ImageSource result;

            var cachedKey = isSmall ? connectorId + "small" : connectorId;
            if (!_cachedConnectorIcons.TryGetValue(cachedKey, out result))
            {
                var connectorPageManager = GetConnectorPageManager(connectorId);
                result = isSmall ? connectorPageManager.GetSmallIcon() : connectorPageManager.GetIcon();
                _cachedConnectorIcons[cachedKey] = result;
            }

            return result;
        }

        public static IList<ConnectorPage> GetWizardPagesForConnector(string connectorId)
        {
            return GetPagesForConnector(connectorId, true);
        }

        public static IList<ConnectorPage> GetEditPagesForConnector(string connectorId)
        {
            return GetPagesForConnector(connectorId, false);
        }

        public static ConnectorPage GetPasswordSyncPageForConnector(string connectorId)
        {
            return GetConnectorPageManager(connectorId).GetPasswordSyncPage();
        }

        public static string CheckRemoteConnectorSettings(Connection connection)
        {
            return _qcServiceClient.CheckRemoteConnectorSettings(connection);
        }

        #region helpers

        /// <summary>
        /// Returns null when the page manager has no pages. Otherwise it returns a new List holding
        /// the same page objects, so adding or removing items does not change the manager's own
        /// collection.
        /// </summary>
        private static IList<ConnectorPage> GetPagesForConnector(string connectorId, bool isWizardPages)
        {
            IList<ConnectorPage> result = null;

            var connectorPageManager = GetConnectorPageManager(connectorId);

            var pages = isWizardPages ? connectorPageManager.GetWizardPages() : connectorPageManager.GetPropertyPages();
            if (pages != null)
            {
                result = new List<ConnectorPage>(pages);
            }

            return result;
        }

        /// <summary>
        /// Never returns null. A missing connector, a connector without a UI configuration, any
        /// exception while loading, or a type that is not a ConnectorUI all end in a
        /// DefaultConnectorPageManager. Nothing is cached here, so every call makes a new instance.
        /// </summary>
        private static ConnectorUI GetConnectorPageManager(string connectorId)
        {
            ConnectorUI result = null;

            var connectorConfig = GetConnector(connectorId);
            if (connectorConfig != null && connectorConfig.UIConfiguration != null)
            {
                try
                {
                    AssemblyName name = new AssemblyName(connectorConfig.UIConfiguration.ImplementationDll);
                    var assemblyFileName = Path.Combine(connectorConfig.ConnectorPath, name.Name + ".dll");
                    
                    var connectorAssembly = Assembly.LoadFrom(assemblyFileName);
                    // If the type is not found, GetType returns null and CreateInstance throws.
                    // The catch below then turns that into the default page manager.
                    var type = connectorAssembly.GetType(connectorConfig.UIConfiguration.ImplementationType);
                    result = Activator.CreateInstance(type) as ConnectorUI;
                }
                catch (Exception ex)
                {
                    // Load failures are only logged at debug level. The UI falls back silently to
                    // the default pages and icons.
                    _log.DebugException("Error while trying to load connector dll", ex);
                }
            }

            return result ?? new DefaultConnectorPageManager();
        }

        private static void CreateQcServiceClients()
        {
            _qcServiceConfigClient = UIClientFactory.CreateQcServiceConfigurationClient();
            _qcServiceClient = UIClientFactory.CreateQcServiceClient();
            _syncHistoryClient = UIClientFactory.CreateQcSyncHistoryClient();
            _qcConnectorsEnumeratorServiceClient = UIClientFactory.CreateQcConnectorsEnumeratorServiceClient();
            _monitorClient = UIClientFactory.CreateQcServiceMonitorMonitorClient(_monitorCallback);
        }

        private static void CloseQcServiceClient(ICommunicationObject client)
        {
            if (client != null)
            {
                try
                {
                    client.Close();
                }
                catch
                {
                    // ignore
                }
            }
        }

        private static void LoadConnectorConfigs()
        {
            // Cleared before the enumerator call, so if EnumerateConnectors throws,
            // ConnectorConfigs is left empty.
            _connectorConfigs.Clear();
            var configs = _qcConnectorsEnumeratorServiceClient.EnumerateConnectors();
            // The connectors are sorted with ConnectorInfoComparer before they are added, so the
            // bound collection receives them in that order.
            configs.Sort(ConnectorInfoComparer.Instance);
            foreach (var config in configs)
            {
                _connectorConfigs.Add(config);
            }
        }

        #endregion
    }
}
