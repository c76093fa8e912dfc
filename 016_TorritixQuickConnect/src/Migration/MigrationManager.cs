/*
 * Imports configuration and, when asked, sync history from an older product store into the current
 * one, and reports each step through the MigrationProgress event. StartMigration picks a chain of
 * steps from context.MigrationSource. Connections, linked connection pairs with their mapping data
 * and schedules, workflows with schedules, Sync History cleanup schedules and password sync rules
 * are saved through one service client. History is then copied directly between the execution
 * databases. The connectionsAnchors dictionary is filled as connections are saved and read later
 * by mapping conversion and MigratePwdSyncHistory50, so connections always run first.
 * StopMigration sets a volatile flag that each step polls, and any exception is logged, reported
 * and rethrown.
 */
#region Using Directives

using Torritix.QuickConnect.ConfigurationManagers;
using Torritix.QuickConnect.Migration.DBManagers;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.SyncHistory;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.QcPasswordService;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Torritix.QuickConnect.MappingStorage;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using IQcService = Torritix.QuickConnect.ServiceModel.Internal.IQcService;
using Connection50 = Torritix.QuickConnect.ServiceModel.Internal.Connection;
using Workflow50 = Torritix.QuickConnect.ServiceModel.Internal.Workflow;
using WorkflowScheduleConfig50 = Torritix.QuickConnect.ServiceModel.Internal.WorkflowScheduleConfiguration;
using MappingScheduleConfig50 = Torritix.QuickConnect.ServiceModel.Internal.MappingScheduleConfiguration;

#endregion Using Directives

namespace Torritix.QuickConnect.Migration
{
    /// <summary>
    /// Holds the state of one import run: the context, four database connection providers built
    /// from it, the anchors gathered from saved connections, a lazily built mapping storage manager
    /// and the stop flag. connectionsAnchors is filled during StartMigration and never cleared, so
    /// one instance serves one import.
    /// </summary>
    public class MigrationManager
    {
        #region Constants

        /// <summary>
        /// Progress texts passed to OnMigrationProgress. The ones containing {0}, {1} or {2} go
        /// through string.Format before being reported.
        /// </summary>
        const string migrationStarted = "Import started";
        const string migrationAbortedByUser = "Import aborted by user";
        const string migrationFinished = "Import completed successfully";

        /// <summary>
        /// {0} is filled with the Name of the saved connection or workflow by SaveConnection and
        /// SaveWorkflow.
        /// </summary>
        const string connectionMigrated = "Imported connection: '{0}'";
        const string mappingDataMigrated = "Imported mapping data for connections";
        const string workflowMigrated = "Imported workflow: '{0}'";
        const string workflowScheduleMigrated = "Imported workflow schedules";
        const string mappingScheduleMigrated = "Imported mapping schedules";
        const string clearSyncHistorySettingsMigrated = "Imported Sync History cleanup schedules";
        const string pwdSyncRulesMigrated = "Imported password sync rules";
        const string workflowHistoryMigrated = "Imported workflow history entry. Workflow: '{0}'. Started: {1}. Finished: {2}";
        const string mappingHistoryMigrated = "Imported mapping history entry. Operation: '{0}'. Started: {1}. Finished: {2}";
        /// <summary>
        /// Batch labels that ProcessContinuousItem passes to ContinuosItemController as the item
        /// name shown in progress updates.
        /// </summary>
        const string pwdSyncHistoryName = "password sync history records";
        const string workflowRunsName = "workflow history records";
        const string mappingHistoryRunsName = "mapping history records";
        const string workflowDetailsName = "additional sync history items";
        const string workflowAndMappingHistoryRunsName = "workflow and mapping history records";
        /// <summary>
        /// {0} receives the joined exception chain built by BuildExceptionMessage.
        /// </summary>
        const string fatalError = "Import failed. Details: {0}";

        #endregion Constants

        #region Fields

        /// <summary>
        /// Class-wide NLog logger. StartMigration writes the full fatal exception to it before
        /// reporting the shortened message and rethrowing.
        /// </summary>
        static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Supplies the source kind, the four database settings, the shared key, the target service
        /// and the MigrateSyncHistory switch. It is read throughout the run and never replaced.
        /// </summary>
        readonly MigrationContext context;

        /// <summary>
        /// The old providers read the source stores. The new execution provider receives the copied
        /// history and the mapping data. All four are built once in the constructor and reused by
        /// every step.
        /// </summary>
        readonly IQcDbConnectionProvider oldConfigurationDbConnectionProvider;
        readonly IQcDbConnectionProvider oldExecutionDbConnectionProvider;
        readonly IQcDbConnectionProvider newConfigurationDbConnectionProvider;
        readonly IQcDbConnectionProvider newExecutionDbConnectionProvider;

        /// <summary>
        /// Maps each saved connection's Id to its UniqueIdAttributes. Only SaveConnection adds
        /// entries. The mapping converters and the password history reader of the 50 path receive
        /// the whole dictionary, so every connection must be saved before those steps run.
        /// </summary>
        readonly Dictionary<Guid, QcAttributeNameCollection> connectionsAnchors = new Dictionary<Guid, QcAttributeNameCollection>();

        /// <summary>
        /// Built on first use by the NewMappingStorageManager property and shared by every linked
        /// pair that has mapping data.
        /// </summary>
        IMappingStorageManager newMappingStorageManager;

        /// <summary>
        /// Set by StopMigration, possibly from another thread, and read before each step and in the
        /// outer item loops. Volatile makes each read see the latest write. Once true it is never
        /// reset on this instance.
        /// </summary>
        volatile bool shouldStop;

        #endregion Fields

        #region Construction and Initialization

        /// <summary>
        /// Builds one connection provider per database from the context's settings and stores the
        /// context for every later step.
        /// </summary>
        public MigrationManager(MigrationContext context)
        {
            this.context = context;

            this.oldConfigurationDbConnectionProvider = DbConnectionProviderFactory.CreateDbConnectionProvider(context.OldConfigurationDbConfig);
            this.oldExecutionDbConnectionProvider = DbConnectionProviderFactory.CreateDbConnectionProvider(context.OldExecutionDbConfig);
            this.newConfigurationDbConnectionProvider = DbConnectionProviderFactory.CreateDbConnectionProvider(context.NewConfigurationDbConfig);
            this.newExecutionDbConnectionProvider = DbConnectionProviderFactory.CreateDbConnectionProvider(context.NewExecutionDbConfig);
        }

        #endregion Construction and Initialization

        #region Events

        /// <summary>
        /// Raised synchronously on the thread that runs StartMigration. It fires once per text
        /// message and once per batch update from ProcessContinuousItem, so a slow handler slows
        /// the import.
        /// </summary>
        public event EventHandler<MigrationProgressEventArgs> MigrationProgress;

        #endregion Events

        #region Methods

        /// <summary>
        /// Runs the whole import on the calling thread and returns when it finishes, stops or
        /// fails. The first switch saves configuration through one service client, which is
        /// disposed before the second switch copies history. The second switch runs only when
        /// MigrateSyncHistory is set. Once shouldStop is true every remaining step is skipped, and
        /// the closing message says aborted or completed. A source value that matches no case runs
        /// no step and still reports completion.
        /// </summary>
        public void StartMigration()
        {
            // Reported before the try block, so handlers see it even when client initialisation
            // below throws.
            this.OnMigrationProgress(MigrationManager.migrationStarted, MigrationMessageType.Information);

            try
            {
                // Must run before any client is created. Both CreateQcServiceClient here and the
                // configuration client in GetServiceInstances come from this factory.
                UIClientFactory.InitializeServicePort();
                using (QcServiceClient qcService = UIClientFactory.CreateQcServiceClient())
                {
                    // Each source runs five steps in the same order: connections, mappings with
                    // schedules, workflows with schedules, cleanup schedules, then password rules.
                    // The sources differ only in which readers and converters each step uses.
                    switch (this.context.MigrationSource)
                    {
                        case MigrationSources.QC50:
                            if (!this.shouldStop)
                            {
                                this.MigrateConnections50(qcService);
                            }

                            // Read after connections and before any schedule step. Schedules whose
                            // service id is not in this list are moved to the target service. The
                            // list is fetched even when a stop has already been requested.
                            ICollection<Guid> serviceInstances = GetServiceInstances();
                            if (!this.shouldStop)
                            {
                                this.MigrateMappingsAndSchedule50(qcService, serviceInstances);
                            }

                            if (!this.shouldStop)
                            {
                                this.MigrateWorkflowsAndSchedule50(qcService, serviceInstances);
                            }

                            if (!this.shouldStop)
                            {
                                this.MigrateClearSyncHistorySchedule50(qcService, serviceInstances);
                            }

                            if (!this.shouldStop)
                            {
                                this.MigratePasswordSyncRules50(qcService);
                            }
                            break;

                        // QC51 and QC52 share the QC50 connection, workflow, cleanup and password
                        // rule steps. Only the mapping converter differs.
                        case MigrationSources.QC51:
                        case MigrationSources.QC52:
                            if (!this.shouldStop)
                            {
                                this.MigrateConnections50(qcService);
                            }

                            ICollection<Guid> qc51ServiceInstances = GetServiceInstances();
                            if (!this.shouldStop)
                            {
                                this.MigrateMappingsAndSchedule5152(qcService, qc51ServiceInstances);
                            }

                            if (!this.shouldStop)
                            {
                                this.MigrateWorkflowsAndSchedule50(qcService, qc51ServiceInstances);
                            }

                            if (!this.shouldStop)
                            {
                                this.MigrateClearSyncHistorySchedule50(qcService, qc51ServiceInstances);
                            }

                            if (!this.shouldStop)
                            {
                                this.MigratePasswordSyncRules50(qcService);
                            }
                            break;

                        // QC53 reads with the current configuration managers. Workflows are saved
                        // as stored, and password rules get the script check in
                        // MigratePasswordSyncRules53.
                        case MigrationSources.QC53:
                            if (!this.shouldStop)
                            {
                                this.MigrateConnections53(qcService);
                            }

                            ICollection<Guid> qc53ServiceInstances = GetServiceInstances();
                            if (!this.shouldStop)
                            {
                                this.MigrateMappingsAndSchedule53(qcService, qc53ServiceInstances);
                            }

                            if (!this.shouldStop)
                            {
                                this.MigrateWorkflowsAndSchedule53(qcService, qc53ServiceInstances);
                            }

                            if (!this.shouldStop)
                            {
                                this.MigrateClearSyncHistorySchedule53(qcService, qc53ServiceInstances);
                            }

                            if (!this.shouldStop)
                            {
                                this.MigratePasswordSyncRules53(qcService);
                            }
                            break;

                        // QC54 follows QC53 except for password rules, which
                        // MigratePasswordSyncRules54 saves unchanged.
                        case MigrationSources.QC54:
                            if (!this.shouldStop)
                            {
                                this.MigrateConnections53(qcService);
                            }

                            ICollection<Guid> qc54ServiceInstances = GetServiceInstances();
                            if (!this.shouldStop)
                            {
                                this.MigrateMappingsAndSchedule53(qcService, qc54ServiceInstances);
                            }

                            if (!this.shouldStop)
                            {
                                this.MigrateWorkflowsAndSchedule53(qcService, qc54ServiceInstances);
                            }

                            if (!this.shouldStop)
                            {
                                this.MigrateClearSyncHistorySchedule53(qcService, qc54ServiceInstances);
                            }

                            if (!this.shouldStop)
                            {
                                this.MigratePasswordSyncRules54(qcService);
                            }
                            break;
                    }
                }

                // History is copied only after the service client has been disposed, and each
                // source uses its own readers. For QC52, QC53 and QC54 no separate password
                // history step runs here.
                if (this.context.MigrateSyncHistory)
                {
                    switch (this.context.MigrationSource)
                    {
                        case MigrationSources.QC50:
                            if (!this.shouldStop)
                            {
                                this.MigrateSyncHistory50();
                            }

                            if (!this.shouldStop)
                            {
                                // 5.0 keeps its password history objects in the pre-5.1 XML.
                                this.MigratePwdSyncHistory50();
                            }
                            break;

                        case MigrationSources.QC51:
                            if (!this.shouldStop)
                            {
                                this.MigrateSyncHistory51();
                            }

                            if (!this.shouldStop)
                            {
                                this.MigratePwdSyncHistory51();
                            }
                            break;

                        // QC52 has its own reader, which also copies operations outside workflow
                        // runs along with their nested details.
                        case MigrationSources.QC52:
                            if (!this.shouldStop)
                            {
                                this.MigrateSyncHistory52();
                            }
                            break;

                        case MigrationSources.QC53:
                            if (!this.shouldStop)
                            {
                                this.MigrateSyncHistory53();
                            }
                            break;

                        // QC54 history is read with exactly the same code as QC53.
                        case MigrationSources.QC54:
                            if (!this.shouldStop)
                            {
                                this.MigrateSyncHistory53();
                            }
                            break;

                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception, including the stack, is logged here. Handlers get only the
                // joined message chain below.
                log.ErrorException("Fatal error.", ex);

                // After reporting, the rethrow skips the abort or completion message at the end,
                // so an error is the last message handlers see.
                this.OnMigrationProgress(string.Format(MigrationManager.fatalError, BuildExceptionMessage(ex)), MigrationMessageType.Error);
                throw;
            }

            // Reached only without an exception. A stop requested at any moment, even after the
            // last step had finished, reports abort rather than completion.
            if (this.shouldStop)
            {
                this.OnMigrationProgress(MigrationManager.migrationAbortedByUser, MigrationMessageType.Error);
            }
            else
            {
                this.OnMigrationProgress(MigrationManager.migrationFinished, MigrationMessageType.Information);
            }
        }

        /// <summary>
        /// Only sets the flag. The running import notices it at its next check, after the item in
        /// progress, and StartMigration then reports the abort.
        /// </summary>
        public void StopMigration()
        {
            this.shouldStop = true;
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// True from the first StopMigration call onward, whether or not an import is running or
        /// has already ended.
        /// </summary>
        public bool IsStopped { get { return this.shouldStop; } }

        #endregion Properties

        #region Private methods

        /// <summary>
        /// Asks the configuration service for its instances and returns their ServiceId values as a
        /// list. The client is disposed before returning. The schedule steps call Contains on the
        /// result for every schedule they save.
        /// </summary>
        private ICollection<Guid> GetServiceInstances()
        {
            using (Torritix.QuickConnect.ServiceModel.Internal.QcServiceConfigurationClient client = UIClientFactory.CreateQcServiceConfigurationClient())
            {
                var result = client.EnumerateServiceInstances()
                    .Select(s => s.ServiceId)
                    .ToList();
                return result;
            }
        }

        /// <summary>
        /// Wraps the text in a TextMigrationItem. The delegate is copied to a local, so a handler
        /// removed on another thread between the null check and the call cannot leave a null to
        /// invoke. With no subscribers the message is dropped.
        /// </summary>
        private void OnMigrationProgress(string message, MigrationMessageType messageType)
        {
            EventHandler<MigrationProgressEventArgs> copy = this.MigrationProgress;
            if (copy != null)
            {
                copy(this, new MigrationProgressEventArgs(new TextMigrationItem(message, messageType)));
            }
        }

        /// <summary>
        /// Forwards ready-made items, such as the batch updates from ContinuosItemController, with
        /// the same copy-then-invoke pattern.
        /// </summary>
        private void OnMigrationProgress(MigrationItem item)
        {
            EventHandler<MigrationProgressEventArgs> copy = this.MigrationProgress;
            if (copy != null)
            {
                copy(this, new MigrationProgressEventArgs(item));
            }
        }

        /// <summary>
        /// Creates the manager once, against the new execution provider, and returns that same
        /// instance on every later call during the run.
        /// </summary>
        private IMappingStorageManager NewMappingStorageManager
        {
            get
            {
                if (this.newMappingStorageManager == null)
                {
                    this.newMappingStorageManager = new MappingStorageManager(newExecutionDbConnectionProvider);
                }

                return this.newMappingStorageManager;
            }
        }

        /// <summary>
        /// Reads every connection with the 52 reader, converts each through MigrationUtils and
        /// saves it through SaveConnection, which also records its anchors. The process-wide value
        /// generation rule serializer is replaced before any connection is read. That setting stays
        /// in force for all later steps until another step assigns it again. With a shared key, the
        /// shared encryption is reset before the first save.
        /// </summary>
        private void MigrateConnections50(IQcService qcService)
        {
            Torritix.QuickConnect.ServiceModel.ValueGenerationRule.ValueGenerationRuleSerializer = new MigrateValueGenerationRuleSerializer52();

            ConnectionConfigManager52 oldConfigManager = new ConnectionConfigManager52(this.oldConfigurationDbConnectionProvider);

            // All connections are read into an array before any is converted or saved.
            Connection52[] connections = oldConfigManager.EnumerateConnections();

            // Re-encryption happens only when a shared key is given.
            bool shouldReencript = !string.IsNullOrEmpty(this.context.SharedKey);

            if (shouldReencript)
            {
                try
                {
                    Encryption.ResetSharedEncryption(AlgorithmFactory.CreateFromString(this.context.SharedKey));
                }
                catch
                {
                    // A key that can't be used stops the import, which reports the error, so no
                    // connection is saved with the wrong encryption.
                    throw;
                }
            }

            // A stop returns at once. Connections already saved stay saved, and the remaining ones
            // never reach connectionsAnchors.
            foreach (Connection52 connection in connections)
            {
                if (this.shouldStop)
                {
                    return;
                }

                var connection53 = MigrationUtils.FixConnection50(connection, true);

                this.SaveConnection(qcService, connection53);
            }
        }

        /// <summary>
        /// Same flow as MigrateConnections50, but with the current connection reader and the 53
        /// conversion. The value generation rule serializer is not assigned here, so whatever
        /// serializer is already set stays in place.
        /// </summary>
        private void MigrateConnections53(IQcService qcService)
        {
            ConnectionConfigManager oldConfigManager = new ConnectionConfigManager(this.oldConfigurationDbConnectionProvider);

            Connection50[] connections = oldConfigManager.EnumerateConnections();

            bool shouldReencript = !string.IsNullOrEmpty(this.context.SharedKey);

            if (shouldReencript)
            {
                try
                {
                    Encryption.ResetSharedEncryption(AlgorithmFactory.CreateFromString(this.context.SharedKey));
                }
                catch
                {
                    // A key that can't be used stops the import, which reports the error, so no
                    // connection is saved with the wrong encryption.
                    throw;
                }
            }

            foreach (Connection50 connection in connections)
            {
                if (this.shouldStop)
                {
                    return;
                }

                Connection50 processedConnection = MigrationUtils.FixConnection53(connection, true);

                this.SaveConnection(qcService, processedConnection);
            }
        }

        /// <summary>
        /// Saves every workflow first and then every workflow schedule, both read from the old
        /// configuration database. The schedule manager is built first because the workflow reader
        /// is constructed on it, and the same instance then yields the schedules. A stop breaks
        /// only the current loop. The schedule loop then checks the flag on its first item and
        /// exits.
        /// </summary>
        private void MigrateWorkflowsAndSchedule50(IQcService qcService, ICollection<Guid> serviceInstances)
        {
            Torritix.QuickConnect.ServiceModel.ValueGenerationRule.ValueGenerationRuleSerializer = new MigrateValueGenerationRuleSerializer52();

            WorkflowScheduleConfigManager oldWorkflowScheduleConfigManager = new WorkflowScheduleConfigManager(this.oldConfigurationDbConnectionProvider);

            WorkflowConfigManager52 configManager = new WorkflowConfigManager52(this.oldConfigurationDbConnectionProvider, oldWorkflowScheduleConfigManager);

            IEnumerable<Workflow52> workflows = configManager.EnumerateWorkflows();

            foreach (Workflow52 oldWorkflow in workflows)
            {
                if (this.shouldStop)
                {
                    break;
                }

                // Each old workflow is converted to the current Workflow type by MigrationUtils
                // before SaveWorkflow stores it and reports its name.
                Workflow50 workflow = MigrationUtils.FixWorkflow52(oldWorkflow);

                this.SaveWorkflow(qcService, workflow);
            }

            bool wasProcessed = false;

            IEnumerable<WorkflowScheduleConfig50> schedulesToMigrate = oldWorkflowScheduleConfigManager.GetAllWorkflowSchedules();

            foreach (WorkflowScheduleConfig50 schedule in schedulesToMigrate)
            {
                if (this.shouldStop)
                {
                    break;
                }

                // A schedule whose ServiceIdToRun is not among the current instances is moved to
                // the target service. Example: with instances {A, B} and target T, a schedule on C
                // is saved on T, while one on A keeps A. The schedule object is changed in place
                // before it is saved.
                if (!serviceInstances.Contains(schedule.Settings.ServiceIdToRun))
                {
                    schedule.Settings.ServiceIdToRun = this.context.TargetServiceInfo.ServiceId;
                }

                qcService.SaveWorkflowSchedule(schedule);
                wasProcessed = true;
            }

            // One summary message covers all schedules. None is sent when there were no schedules
            // or the loop stopped before the first save.
            if (wasProcessed)
            {
                this.OnMigrationProgress(MigrationManager.workflowScheduleMigrated, MigrationMessageType.Information);
            }
        }

        /// <summary>
        /// Same sequence as MigrateWorkflowsAndSchedule50, but the workflows are already in the
        /// current type and are saved without conversion.
        /// </summary>
        private void MigrateWorkflowsAndSchedule53(IQcService qcService, ICollection<Guid> serviceInstances)
        {
            WorkflowScheduleConfigManager oldWorkflowScheduleConfigManager = new WorkflowScheduleConfigManager(this.oldConfigurationDbConnectionProvider);

            WorkflowConfigManager configManager = new WorkflowConfigManager(this.oldConfigurationDbConnectionProvider, oldWorkflowScheduleConfigManager);

            Workflow50[] oldWorkflows = configManager.EnumerateWorkflows();

            foreach (Torritix.QuickConnect.ServiceModel.Internal.Workflow oldWorkflow in oldWorkflows)
            {
                if (this.shouldStop)
                {
                    break;
                }

                Workflow50 workflow = oldWorkflow;

                this.SaveWorkflow(qcService, workflow);
            }

            bool wasProcessed = false;

            IEnumerable<WorkflowScheduleConfig50> schedulesToMigrate = oldWorkflowScheduleConfigManager.GetAllWorkflowSchedules();

            foreach (WorkflowScheduleConfig50 schedule in schedulesToMigrate)
            {
                if (this.shouldStop)
                {
                    break;
                }

                if (!serviceInstances.Contains(schedule.Settings.ServiceIdToRun))
                {
                    schedule.Settings.ServiceIdToRun = this.context.TargetServiceInfo.ServiceId;
                }

                qcService.SaveWorkflowSchedule(schedule);
                wasProcessed = true;
            }

            if (wasProcessed)
            {
                this.OnMigrationProgress(MigrationManager.workflowScheduleMigrated, MigrationMessageType.Information);
            }
        }

        /// <summary>
        /// The 50 converter reads through a provider created by DbConnectionProviderFactory50 from
        /// the old execution settings, not through the shared oldExecutionDbConnectionProvider.
        /// </summary>
        private void MigrateMappingsAndSchedule50(IQcService qcService, ICollection<Guid> serviceInstances)
        {
            var oldExecutionDbConnectionProvider50 = Migration.DBManagers.DbConnectionProviderFactory50.CreateDbConnectionProvider(context.OldExecutionDbConfig);

            MigrateMappingsAndSchedule50_53(qcService, serviceInstances, new MappingConverter50(oldExecutionDbConnectionProvider50));
        }

        /// <summary>
        /// MappingConverter51 reads through the shared old execution provider.
        /// </summary>
        private void MigrateMappingsAndSchedule5152(IQcService qcService, ICollection<Guid> serviceInstances)
        {
            MigrateMappingsAndSchedule50_53(qcService, serviceInstances, new MappingConverter51(this.oldExecutionDbConnectionProvider));
        }

        /// <summary>
        /// MappingConverter53 is built without a provider. The copy loop in
        /// MigrateMappingsAndSchedule50_53 still reads the old mapping storage itself.
        /// </summary>
        private void MigrateMappingsAndSchedule53(IQcService qcService, ICollection<Guid> serviceInstances)
        {
            MigrateMappingsAndSchedule50_53(qcService, serviceInstances, new MappingConverter53());
        }

        /// <summary>
        /// Shared body for all sources. It saves every linked connections pair, copies the pair's
        /// non-empty mapping sub-storages from the old execution store into the new one through the
        /// given converter, and then saves mapping schedules with the same retargeting rule used
        /// for workflow schedules. The converter is handed connectionsAnchors, so connections must
        /// already have been saved in this run.
        /// </summary>
        private void MigrateMappingsAndSchedule50_53(IQcService qcService, ICollection<Guid> serviceInstances, IMappingConverter mappingConverter)
        {
            Torritix.QuickConnect.ServiceModel.ValueGenerationRule.ValueGenerationRuleSerializer = new MigrateValueGenerationRuleSerializer52();

            bool wasProcessed = false;

            bool atLeastOneMigrateFailed = false;

            MappingScheduleConfigManager oldMappingScheduleConfigManager = new MappingScheduleConfigManager(oldConfigurationDbConnectionProvider);

            LinkedConnectionsPairConfigManager oldLinkedConnectionsPairConfigManager = new LinkedConnectionsPairConfigManager(oldConfigurationDbConnectionProvider, oldMappingScheduleConfigManager);

            MappingStorageManager oldMappingStorageManager = new MappingStorageManager(oldExecutionDbConnectionProvider);
            // Each pair is saved to the service before its mapping data is written directly into
            // the new execution store.
            IEnumerable<LinkedConnectionsPair> linkedConnectionsPairs = oldLinkedConnectionsPairConfigManager.EnumerateLinkedConnectionsPairs();

            foreach (LinkedConnectionsPair linkedConnectionsPair in linkedConnectionsPairs)
            {
                if (this.shouldStop)
                {
                    break;
                }

                qcService.SaveLinkedConnectionsPair(linkedConnectionsPair);
                wasProcessed = true;

                IMappingStorage oldMappingStorage;
                // A pair with no storage in the old store is still saved, just without mapping
                // data.
                bool hasOldMappingStorage = oldMappingStorageManager.TryGetMappingStorage(linkedConnectionsPair.Id, out oldMappingStorage);
                if (hasOldMappingStorage)
                {
                    // The lazily created manager is shared by all pairs in the run.
                    var mappingStorageManager = this.NewMappingStorageManager;

                    IMappingStorage newMappingStorage = mappingStorageManager.GetMappingStorage(linkedConnectionsPair, true);

                    IEnumerable<IMappingSubStorage> mappingSubStorages = oldMappingStorage.GetAllNotEmptySubstorages();

                    // The stop flag is checked only per pair. A requested stop therefore takes
                    // effect after the current pair's mapping data has been fully copied.
                    foreach (IMappingSubStorage oldMappingSubStorage in mappingSubStorages)
                    {
                        // The old and new sub-storages are matched by LinkedObjectTypesPairId. The
                        // same id selects the linked object type pair passed to the converter.
                        IMappingSubStorage newMappingSubStorage = newMappingStorage.GetSubStorage(oldMappingSubStorage.LinkedObjectTypesPairId);
                        IEnumerable<MappingData> mappingDatas = oldMappingSubStorage.GetAllMappingData();

                        foreach (MappingData mappingData in mappingDatas)
                        {
                            // The converter gets the object type pair, one stored mapping item and
                            // the anchors of every connection saved so far.
                            var convertedMappingDataResult = mappingConverter.ConvertMappingData(linkedConnectionsPair.LinkedObjectTypePairs[oldMappingSubStorage.LinkedObjectTypesPairId], mappingData, this.connectionsAnchors);

                            // Only a successful conversion is saved. An item whose conversion
                            // reports an error is skipped without a message, and the loop goes on
                            // with the next item.
                            convertedMappingDataResult.OnSuccess(md => newMappingSubStorage.SaveMappingData(md));
                            convertedMappingDataResult.OnError(err => atLeastOneMigrateFailed = true);
                        }
                    }
                }
            }

            // Reported when at least one pair was saved, whether or not any pair had mapping data.
            if (wasProcessed)
            {
                this.OnMigrationProgress(MigrationManager.mappingDataMigrated, MigrationMessageType.Information);
            }

            // Reset, so the schedule message below depends only on whether schedules were saved.
            wasProcessed = false;

            IEnumerable<MappingScheduleConfig50> mappingSchedules = oldMappingScheduleConfigManager.GetAllMappingSchedules();

            foreach (MappingScheduleConfig50 mappingSchedule in mappingSchedules)
            {
                if (this.shouldStop)
                {
                    break;
                }

                // Same retargeting as workflow schedules: a service id not among the current
                // instances is replaced by the target service id.
                if (!serviceInstances.Contains(mappingSchedule.Settings.ServiceIdToRun))
                {
                    mappingSchedule.Settings.ServiceIdToRun = this.context.TargetServiceInfo.ServiceId;
                }

                qcService.SaveMappingSchedule(mappingSchedule);
                wasProcessed = true;
            }

            if (wasProcessed)
            {
                this.OnMigrationProgress(MigrationManager.mappingScheduleMigrated, MigrationMessageType.Information);
            }
        }

        /// <summary>
        /// Rebuilds each Sync History cleanup schedule from its schedule settings and the settings
        /// record named by ClearSyncHistorySettingsId, retargets it like the other schedules, and
        /// saves it through the service. The QC53 and QC54 paths reach this method as well, so it
        /// replaces the static serializer on those paths too.
        /// </summary>
        private void MigrateClearSyncHistorySchedule50(IQcService qcService, ICollection<Guid> serviceInstances)
        {
            Torritix.QuickConnect.ServiceModel.ValueGenerationRule.ValueGenerationRuleSerializer = new MigrateValueGenerationRuleSerializer52();

            ClearSyncHistoryScheduleManager oldClearSyncHistoryScheduleManager = new ClearSyncHistoryScheduleManager(this.oldConfigurationDbConnectionProvider);

            ClearSyncHistorySettingsManager oldClearSyncHistorySettingsManager = new ClearSyncHistorySettingsManager(this.oldConfigurationDbConnectionProvider, oldClearSyncHistoryScheduleManager);

            oldClearSyncHistoryScheduleManager.GetAllClearSyncHistorySchedules();

            bool wasProcessed = false;

            if (oldClearSyncHistoryScheduleManager != null && oldClearSyncHistorySettingsManager != null)
            {
                foreach (ClearSyncHistoryScheduleConfiguration schedule in oldClearSyncHistoryScheduleManager.GetAllClearSyncHistorySchedules())
                {
                    if (this.shouldStop)
                    {
                        break;
                    }

                    ClearSyncHistorySettings settings = oldClearSyncHistorySettingsManager.GetClearSyncHistorySettings(schedule.ClearSyncHistorySettingsId);

                    // The schedule and its settings are combined into one configuration. The
                    // service id check then uses that configuration's ScheduleSettings.
                    var config = new ClearSyncHistoryConfiguration(schedule.Settings, settings);
                    if (!serviceInstances.Contains(config.ScheduleSettings.ServiceIdToRun))
                    {
                        config.ScheduleSettings.ServiceIdToRun = this.context.TargetServiceInfo.ServiceId;
                    }

                    qcService.SaveScheduleClearSyncHistoryConfig(config);
                    wasProcessed = true;
                }
            }

            if (wasProcessed)
            {
                this.OnMigrationProgress(clearSyncHistorySettingsMigrated, MigrationMessageType.Information);
            }
        }

        /// <summary>
        /// Delegates unchanged to MigrateClearSyncHistorySchedule50, so every source reads cleanup
        /// schedules the same way.
        /// </summary>
        private void MigrateClearSyncHistorySchedule53(IQcService qcService, ICollection<Guid> serviceInstances)
        {
            MigrateClearSyncHistorySchedule50(qcService, serviceInstances);
        }

        /// <summary>
        /// Reads rules with the 52 password storage manager, which is given both old providers.
        /// Each rule is converted by MigrationUtils and saved, and one summary message follows if
        /// any rule was saved.
        /// </summary>
        private void MigratePasswordSyncRules50(IQcService qcService)
        {
            Torritix.QuickConnect.ServiceModel.ValueGenerationRule.ValueGenerationRuleSerializer = new MigrateValueGenerationRuleSerializer52();

            bool wasProcessed = false;

            PasswordStorageManager52 oldManager = new PasswordStorageManager52(this.oldConfigurationDbConnectionProvider, this.oldExecutionDbConnectionProvider);
            if (oldManager != null)
            {
                foreach (PasswordSynchronizationRule52 entry in oldManager.GetConfigurationEntries())
                {
                    if (this.shouldStop)
                    {
                        break;
                    }

                    Torritix.QuickConnect.ServiceModel.Internal.PasswordSynchronizationRule rule = MigrationUtils.FixPasswordSyncRule52(entry);
                    qcService.SavePasswordSynchronizationRule(rule);
                    wasProcessed = true;
                }
            }

            if (wasProcessed)
            {
                this.OnMigrationProgress(pwdSyncRulesMigrated, MigrationMessageType.Information);
            }
        }

        /// <summary>
        /// Saves rules that are already in the current type, after deriving
        /// RunPasswordTransformationExtension from the extension's ScriptText parameter.
        /// </summary>
        private void MigratePasswordSyncRules53(IQcService qcService)
        {
            bool wasProcessed = false;

            PasswordStorageManager manager = new PasswordStorageManager(this.oldConfigurationDbConnectionProvider, this.oldExecutionDbConnectionProvider);
            if (manager != null)
            {
                foreach (Torritix.QuickConnect.ServiceModel.Internal.PasswordSynchronizationRule entry in manager.GetConfigurationEntries())
                {
                    if (this.shouldStop)
                    {
                        break;
                    }

                    // Rules without a transformation extension keep the flag as read. Otherwise
                    // the flag is true only when a ScriptText parameter exists and its value is
                    // neither null nor empty. A missing ScriptText parameter gives false.
                    if (entry.PasswordTransformationExtension != null)
                    {
                        ExtensionParameter parameter = null;
                        if (entry.PasswordTransformationExtension.Parameters.TryGetValue("ScriptText", out parameter))
                        {
                            entry.RunPasswordTransformationExtension = !string.IsNullOrEmpty(parameter.Value);
                        }
                        else
                        {
                            entry.RunPasswordTransformationExtension = false;
                        }
                    }

                    qcService.SavePasswordSynchronizationRule(entry);
                    wasProcessed = true;
                }
            }

            if (wasProcessed)
            {
                this.OnMigrationProgress(pwdSyncRulesMigrated, MigrationMessageType.Information);
            }
        }

        /// <summary>
        /// Saves every rule exactly as read, without the ScriptText adjustment applied for QC53.
        /// </summary>
        private void MigratePasswordSyncRules54(IQcService qcService)
        {
            bool wasProcessed = false;

            PasswordStorageManager manager = new PasswordStorageManager(this.oldConfigurationDbConnectionProvider, this.oldExecutionDbConnectionProvider);
            if (manager != null)
            {
                foreach (Torritix.QuickConnect.ServiceModel.Internal.PasswordSynchronizationRule entry in manager.GetConfigurationEntries())
                {
                    if (this.shouldStop)
                    {
                        break;
                    }

                    qcService.SavePasswordSynchronizationRule(entry);
                    wasProcessed = true;
                }
            }

            if (wasProcessed)
            {
                this.OnMigrationProgress(pwdSyncRulesMigrated, MigrationMessageType.Information);
            }
        }

        /// <summary>
        /// Copies password history entries into the new execution store one operation result at a
        /// time, as a counted batch. The reader receives connectionsAnchors. An entry is saved only
        /// when IsOperationExists returns false for it in the new store.
        /// </summary>
        private void MigratePwdSyncHistory50()
        {
            PasswordStorageManager50 syncHistoryManager = new PasswordStorageManager50(oldExecutionDbConnectionProvider);
            if (syncHistoryManager != null)
            {
                Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager newSyncHistoryDbManager = new Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager(
                    this.newExecutionDbConnectionProvider,
                    new EmptyExecutionStorageManager());
                // The count is read before enumeration starts and is used only for progress
                // reporting.
                int allHistoryItemsToMigrateCount = syncHistoryManager.AllHistoryEntriesCount();

                Action<IOperationResult> itemFunc = (o) =>
                    {
                        if (!newSyncHistoryDbManager.IsOperationExists(o))
                        {
                            newSyncHistoryDbManager.SaveOperationResult(o);
                        }
                    };
                this.ProcessContinuousItem<IOperationResult>(pwdSyncHistoryName, allHistoryItemsToMigrateCount, syncHistoryManager.FindAllHistoryEntries(this.connectionsAnchors), itemFunc);
                
            }
        }

        /// <summary>
        /// Copies finished workflow runs and then finished mapping runs, each as its own counted
        /// batch. Each run is rebuilt by MigrateWorkflowRun50 or MigrateMappingRun50. Both managers
        /// are given an EmptyExecutionStorageManager.
        /// </summary>
        private void MigrateSyncHistory50()
        {
            SyncHistoryDbManager50 oldSyncHistoryManager = new SyncHistoryDbManager50(oldExecutionDbConnectionProvider, new EmptyExecutionStorageManager());

            Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager newSyncHistoryDbManager = new Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager(this.newExecutionDbConnectionProvider, new EmptyExecutionStorageManager());

            int workflowRunsCount = oldSyncHistoryManager.GetFinishedWorkflowRunsCount();
            this.ProcessContinuousItem<WorkflowSyncHistoryRun50>(MigrationManager.workflowRunsName, workflowRunsCount, oldSyncHistoryManager.GetFinishedWorkflowRuns(), o => this.MigrateWorkflowRun50(oldSyncHistoryManager, newSyncHistoryDbManager, o));

            int mappingRunsCount = oldSyncHistoryManager.GetFinishedMappingRunsCount();
            this.ProcessContinuousItem<MappingSyncHistoryRun50>(MigrationManager.mappingHistoryRunsName, mappingRunsCount, oldSyncHistoryManager.GetFinishedMappingRuns(), o => this.MigrateMappingRun50(oldSyncHistoryManager, newSyncHistoryDbManager, o));
        }

        /// <summary>
        /// Like MigratePwdSyncHistory50, but the reader takes no anchors and every entry is saved
        /// without checking whether it already exists.
        /// </summary>
        private void MigratePwdSyncHistory51()
        {
            PasswordStorageManager51 syncHistoryManager = new PasswordStorageManager51(oldExecutionDbConnectionProvider);
            if (syncHistoryManager != null)
            {
                Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager newSyncHistoryDbManager = new Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager(
                    this.newExecutionDbConnectionProvider, 
                    new EmptyExecutionStorageManager());
                int allHistoryItemsToMigrateCount = syncHistoryManager.AllHistoryEntriesCount();

                this.ProcessContinuousItem<IOperationResult>(
                    pwdSyncHistoryName, 
                    allHistoryItemsToMigrateCount, 
                    syncHistoryManager.FindAllHistoryEntries(), 
                    o => newSyncHistoryDbManager.SaveOperationResult(o));
            }
        }

        /// <summary>
        /// Same two batches as MigrateSyncHistory50, using the 51 reader and run types.
        /// </summary>
        private void MigrateSyncHistory51()
        {
            SyncHistoryDbManager51 oldSyncHistoryManager = new SyncHistoryDbManager51(oldExecutionDbConnectionProvider, new EmptyExecutionStorageManager());

            Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager newSyncHistoryDbManager = new Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager(this.newExecutionDbConnectionProvider, new EmptyExecutionStorageManager());

            int workflowRunsCount = oldSyncHistoryManager.GetFinishedWorkflowRunsCount();
            this.ProcessContinuousItem<WorkflowSyncHistoryRun51>(
                MigrationManager.workflowRunsName, 
                workflowRunsCount, 
                oldSyncHistoryManager.GetFinishedWorkflowRuns(), 
                o => this.MigrateWorkflowRun51(oldSyncHistoryManager, newSyncHistoryDbManager, o));

            int mappingRunsCount = oldSyncHistoryManager.GetFinishedMappingRunsCount();
            this.ProcessContinuousItem<MappingSyncHistoryRun51>(
                MigrationManager.mappingHistoryRunsName, 
                mappingRunsCount, 
                oldSyncHistoryManager.GetFinishedMappingRuns(), 
                o => this.MigrateMappingRun51(oldSyncHistoryManager, newSyncHistoryDbManager, o));
        }

        /// <summary>
        /// Runs the two batches of the 51 flow and adds a third one: operation results that belong
        /// to no workflow run, each copied together with its reference values and nested
        /// operations.
        /// </summary>
        private void MigrateSyncHistory52()
        {
            SyncHistoryDbManager52 oldSyncHistoryManager = new SyncHistoryDbManager52(oldExecutionDbConnectionProvider, new EmptyExecutionStorageManager());

            Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager newSyncHistoryDbManager = new Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager(this.newExecutionDbConnectionProvider, new EmptyExecutionStorageManager());

            int workflowRunsCount = oldSyncHistoryManager.GetFinishedWorkflowRunsCount();
            this.ProcessContinuousItem<WorkflowSyncHistoryRun51>(
                MigrationManager.workflowRunsName,
                workflowRunsCount,
                oldSyncHistoryManager.GetFinishedWorkflowRuns(),
                o => this.MigrateWorkflowRun52(oldSyncHistoryManager, newSyncHistoryDbManager, o));

            int mappingRunsCount = oldSyncHistoryManager.GetFinishedMappingRunsCount();
            this.ProcessContinuousItem<MappingSyncHistoryRun51>(
                MigrationManager.mappingHistoryRunsName,
                mappingRunsCount,
                oldSyncHistoryManager.GetFinishedMappingRuns(),
                o => this.MigrateMappingRun52(oldSyncHistoryManager, newSyncHistoryDbManager, o));

            int detailsItemsCount = oldSyncHistoryManager.GetNotWorkflowRunOperationResultsCount();
            this.ProcessContinuousItem<SyncHistoryOperation>(
                    MigrationManager.workflowDetailsName,
                    detailsItemsCount,
                    oldSyncHistoryManager.GetNotWorkflowRunOperationResults().Cast<SyncHistoryOperation>(),
                    o =>
                        {
                            // An operation already present in the new store is skipped together
                            // with all of its details.
                            if (!newSyncHistoryDbManager.IsOperationExists(o))
                            {
                                long newOperationId = newSyncHistoryDbManager.SaveOperationResult(o);
                                // Standalone operations save their nested operations through the
                                // overload without run or step ids. The top-level operation o is
                                // passed to every nested save at any depth.
                                this.SaveOperationDetails52(newOperationId, o, oldSyncHistoryManager, newSyncHistoryDbManager, (opId, cookie, nestedOperation) => newSyncHistoryDbManager.SaveNestedOperation(opId, cookie, nestedOperation, o));
                            }
                        });
        }

        /// <summary>
        /// Reads with the current SyncHistoryDbManager over the old provider and writes with
        /// another instance over the new provider. Otherwise it runs the same three batches as
        /// MigrateSyncHistory52.
        /// </summary>
        private void MigrateSyncHistory53()
        {
            Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager oldSyncHistoryManager = new Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager(oldExecutionDbConnectionProvider, new EmptyExecutionStorageManager());

            Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager newSyncHistoryDbManager = new Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager(this.newExecutionDbConnectionProvider, new EmptyExecutionStorageManager());

            int workflowRunsCount = oldSyncHistoryManager.GetFinishedWorkflowRunsCount();
            this.ProcessContinuousItem<IWorkflowSyncHistoryRun>(
                MigrationManager.workflowRunsName, 
                workflowRunsCount, 
                oldSyncHistoryManager.GetFinishedWorkflowRuns(), 
                o => this.MigrateWorkflowRun53(oldSyncHistoryManager, newSyncHistoryDbManager, o));

            int mappingRunsCount = oldSyncHistoryManager.GetFinishedMappingRunsCount();
            this.ProcessContinuousItem<IMappingSyncHistoryRun>(
                MigrationManager.mappingHistoryRunsName, 
                mappingRunsCount, 
                oldSyncHistoryManager.GetFinishedMappingRuns(), 
                o => this.MigrateMappingRun53(oldSyncHistoryManager, newSyncHistoryDbManager, o));

            int detailsItemsCount = oldSyncHistoryManager.GetNotWorkflowRunOperationResultsCount();
            this.ProcessContinuousItem<SyncHistoryOperation>(
                MigrationManager.workflowDetailsName, 
                detailsItemsCount, 
                oldSyncHistoryManager.GetNotWorkflowRunOperationResults().Cast<SyncHistoryOperation>(), 
                o =>
                {
                    if (!newSyncHistoryDbManager.IsOperationExists(o))
                    {
                        long newOperationId = newSyncHistoryDbManager.SaveOperationResult(o);
                        this.SaveOperationDetails53(newOperationId, o, oldSyncHistoryManager, newSyncHistoryDbManager, (opId, cookie, nestedOperation) => newSyncHistoryDbManager.SaveNestedOperation(opId, cookie, nestedOperation, o));
                    }
                });
        }

        /// <summary>
        /// Rebuilds one workflow run in the new store. New ids are created for the run, each step
        /// run and each operation, while reads from the old store keep using the old ids. The link
        /// between old and new ids lives only in local variables, so everything belonging to a run
        /// is copied within this one call.
        /// </summary>
        private void MigrateWorkflowRun50(SyncHistoryDbManager50 oldSyncHistoryManager, Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager newSyncHistoryDbManager, WorkflowSyncHistoryRun50 workflowRun)
        {
            // Gets the steps runs list before workflow run registration
            WorkflowStepSyncHistoryRun50[] workflowStepRuns = oldSyncHistoryManager.GetWorkflowStepRuns(workflowRun.RunId).ToArray();

            // Retrieves the "old" workflow run id
            long oldWorkflowRunId = workflowRun.RunId;
            // Done before CreateWorkflowRun. In the reverse order, the clear for this workflow id
            // and start time could reach the run just created.
            newSyncHistoryDbManager.ClearWorkflowRun(workflowRun.WorkflowId, workflowRun.StartTime);

            long newWorkflowRunId = newSyncHistoryDbManager.CreateWorkflowRun(workflowRun, workflowRun.Workflow);

            foreach (var oldStepRun in workflowStepRuns)
            {                
                // Retrieves the "old" step run id
                long oldStepRunId = oldStepRun.StepRunId;

                // The step's WorkflowRunId is overwritten with the new run id before the step is
                // saved. The old StepRunId was kept above because the old store is still queried
                // by it.
                oldStepRun.WorkflowRunId = newWorkflowRunId;

                long newStepRunId = newSyncHistoryDbManager.CreateWorkflowStepRun(oldStepRun, oldStepRun.WorkflowStepRunConfiguration);

                // Load all the operations for this workflow run and step
                var operationResults = oldSyncHistoryManager.GetOperationResults(oldWorkflowRunId, oldStepRunId);
                foreach (SyncHistoryOperation oprRes in operationResults)
                {
                    long oldOpId = oprRes.Id;
                    // Each operation gets a new id. Its reference values are read under the old id
                    // and attached under this new one.
                    long newOpId = newSyncHistoryDbManager.SaveOperationResult(newWorkflowRunId, newStepRunId, oprRes);
                    // Values are copied only for attributes listed in the request's
                    // UpdatedRefAttributes. A null request, or a request type other than
                    // provision, deprovision or update, copies none.
                    foreach (string refAttrName in GetUpdatedRefAttributes(oprRes.Operation.OperationRequest))
                    {
                        var refAttr = oldSyncHistoryManager.GetReferenceOperationValues(oldOpId, refAttrName);
                        newSyncHistoryDbManager.SaveReferenceOperationValues(newOpId, refAttrName, refAttr);
                    }
                }

                // Load all the Mapping Operations for this workflow run
                var mappingOperationResults = oldSyncHistoryManager.GetMappingOperationResults(oldWorkflowRunId, oldStepRunId);
                foreach (var mappingRes in mappingOperationResults)
                {
                    // Mapping results are saved under the new run and step ids.
                    newSyncHistoryDbManager.SaveMappingOperationResult(newWorkflowRunId, newStepRunId, mappingRes);
                }
            }
        }

        /// <summary>
        /// Same sequence as MigrateWorkflowRun50, using the 51 reader and run types.
        /// </summary>
        private void MigrateWorkflowRun51(SyncHistoryDbManager51 oldSyncHistoryManager, Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager newSyncHistoryDbManager, WorkflowSyncHistoryRun51 workflowRun)
        {
            // Gets the steps runs list before workflow run registration
            WorkflowStepSyncHistoryRun51[] workflowStepRuns = oldSyncHistoryManager.GetWorkflowStepRuns(workflowRun.RunId).ToArray();

            // Retrieves the "old" workflow run id
            long oldWorkflowRunId = workflowRun.RunId;
            newSyncHistoryDbManager.ClearWorkflowRun(workflowRun.WorkflowId, workflowRun.StartTime);

            long newWorkflowRunId = newSyncHistoryDbManager.CreateWorkflowRun(workflowRun, workflowRun.Workflow);

            foreach (var oldStepRun in workflowStepRuns)
            {
                // Retrieves the "old" step run id
                long oldStepRunId = oldStepRun.StepRunId;

                oldStepRun.WorkflowRunId = newWorkflowRunId;

                long newStepRunId = newSyncHistoryDbManager.CreateWorkflowStepRun(oldStepRun, oldStepRun.WorkflowStepRunConfiguration);

                // Load all the operations for this workflow run and step
                var operationResults = oldSyncHistoryManager.GetOperationResults(oldWorkflowRunId, oldStepRunId);
                foreach (SyncHistoryOperation oprRes in operationResults)
                {
                    long oldOpId = oprRes.Id;
                    long newOpId = newSyncHistoryDbManager.SaveOperationResult(newWorkflowRunId, newStepRunId, oprRes);
                    foreach (string refAttrName in GetUpdatedRefAttributes(oprRes.Operation.OperationRequest))
                    {
                        var refAttr = oldSyncHistoryManager.GetReferenceOperationValues(oldOpId, refAttrName);
                        newSyncHistoryDbManager.SaveReferenceOperationValues(newOpId, refAttrName, refAttr);
                    }
                }

                // Load all the Mapping Operations for this workflow run
                var mappingOperationResults = oldSyncHistoryManager.GetMappingOperationResults(oldWorkflowRunId, oldStepRunId);
                foreach (var mappingRes in mappingOperationResults)
                {
                    newSyncHistoryDbManager.SaveMappingOperationResult(newWorkflowRunId, newStepRunId, mappingRes);
                }
            }
        }

        /// <summary>
        /// Like MigrateWorkflowRun51, but each operation's details go through
        /// SaveOperationDetails52, which also copies nested operations at any depth.
        /// </summary>
        private void MigrateWorkflowRun52(SyncHistoryDbManager52 oldSyncHistoryManager, Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager newSyncHistoryDbManager, WorkflowSyncHistoryRun51 workflowRun)
        {
            // Gets the steps runs list before workflow run registration
            WorkflowStepSyncHistoryRun51[] workflowStepRuns = oldSyncHistoryManager.GetWorkflowStepRuns(workflowRun.RunId).ToArray();

            // Retrieves the "old" workflow run id
            long oldWorkflowRunId = workflowRun.RunId;
            newSyncHistoryDbManager.ClearWorkflowRun(workflowRun.WorkflowId, workflowRun.StartTime);

            long newWorkflowRunId = newSyncHistoryDbManager.CreateWorkflowRun(workflowRun, workflowRun.Workflow);

            foreach (var oldStepRun in workflowStepRuns)
            {
                // Retrieves the "old" step run id
                long oldStepRunId = oldStepRun.StepRunId;

                oldStepRun.WorkflowRunId = newWorkflowRunId;

                long newStepRunId = newSyncHistoryDbManager.CreateWorkflowStepRun(oldStepRun, oldStepRun.WorkflowStepRunConfiguration);

                // Load all the operations for this workflow run and step
                var operationResults = oldSyncHistoryManager.GetOperationResults(oldWorkflowRunId, oldStepRunId);
                foreach (var operationResult in operationResults)
                {
                    // Cast to SyncHistoryOperation, which carries the Id and the request that the
                    // details copy needs.
                    var oldOperation = (SyncHistoryOperation)operationResult;
                    long newId = newSyncHistoryDbManager.SaveOperationResult(newWorkflowRunId, newStepRunId, oldOperation);
                    // The delegate captures the new run and step ids and the top-level operation,
                    // so nested operations at every depth are linked to this step and receive that
                    // operation.
                    SaveOperationDetails52(newId,
                        oldOperation,
                        oldSyncHistoryManager,
                        newSyncHistoryDbManager,
                        (opId, cookie, nestedOperation) => newSyncHistoryDbManager.SaveNestedOperation(newWorkflowRunId, newStepRunId, opId, cookie, nestedOperation, oldOperation));
                }

                // Load all the Mapping Operations for this workflow run
                var mappingOperationResults = oldSyncHistoryManager.GetMappingOperationResults(oldWorkflowRunId, oldStepRunId);
                foreach (var mappingRes in mappingOperationResults)
                {
                    newSyncHistoryDbManager.SaveMappingOperationResult(newWorkflowRunId, newStepRunId, mappingRes);
                }
            }
        }

        /// <summary>
        /// Like MigrateWorkflowRun52, but the run's workflow and each step's configuration are read
        /// from the old store by their old ids rather than taken from the run objects. Details are
        /// copied through SaveOperationDetails53.
        /// </summary>
        private void MigrateWorkflowRun53(Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager oldSyncHistoryManager, Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager newSyncHistoryDbManager, IWorkflowSyncHistoryRun workflowRun)
        {
            // Gets the steps runs list before workflow run registration
            WorkflowStepSyncHistoryRun[] workflowStepRuns = oldSyncHistoryManager.GetWorkflowStepRuns(workflowRun.RunId).Cast<WorkflowStepSyncHistoryRun>().ToArray();

            // Retrieves the "old" workflow run id
            long oldWorkflowRunId = workflowRun.RunId;
            newSyncHistoryDbManager.ClearWorkflowRun(workflowRun.WorkflowId, workflowRun.StartTime);

            Workflow50 workflow = oldSyncHistoryManager.GetWorkflowRunConfiguration(oldWorkflowRunId);

            long newWorkflowRunId = newSyncHistoryDbManager.CreateWorkflowRun(workflowRun, workflow);

            foreach (var oldStepRun in workflowStepRuns)
            {
                // Retrieves the "old" step run id
                long oldStepRunId = oldStepRun.StepRunId;

                // Read with the old ids, before the step's WorkflowRunId is overwritten below.
                IWorkflowStepRunConfiguration configuration = oldSyncHistoryManager.GetWorkflowStepRunConfiguration(oldWorkflowRunId, oldStepRunId);

                oldStepRun.WorkflowRunId = newWorkflowRunId;

                long newStepRunId = newSyncHistoryDbManager.CreateWorkflowStepRun(oldStepRun, configuration);

                // Load all the operations for this workflow run and step
                var operationResults = oldSyncHistoryManager.GetOperationResults(oldWorkflowRunId, oldStepRunId);
                foreach (var operationResult in operationResults)
                {
                    var oldOperation = (SyncHistoryOperation)operationResult;
                    long newId = newSyncHistoryDbManager.SaveOperationResult(newWorkflowRunId, newStepRunId, oldOperation);
                    SaveOperationDetails53(newId,
                        oldOperation,
                        oldSyncHistoryManager,
                        newSyncHistoryDbManager,
                        (opId, cookie, nestedOperation) => newSyncHistoryDbManager.SaveNestedOperation(newWorkflowRunId, newStepRunId, opId, cookie, nestedOperation, oldOperation));
                }

                // Load all the Mapping Operations for this workflow run
                var mappingOperationResults = oldSyncHistoryManager.GetMappingOperationResults(oldWorkflowRunId, oldStepRunId, EmptyArray<PropertyFilter>.Instance, Guid.Empty, -1);
                foreach (var mappingRes in mappingOperationResults)
                {
                    newSyncHistoryDbManager.SaveMappingOperationResult(newWorkflowRunId, newStepRunId, mappingRes);
                }
            }
        }

        /// <summary>
        /// Copies the reference values and nested operations of one operation, then recurses into
        /// each nested operation under its new id. Example: A is saved as 10 and has a nested B;
        /// the delegate saves B under parent 10 and returns 11, and the recursion copies B's
        /// references and nests its child C as 12 under 11. Recursion stops when a request lists no
        /// nested descriptors. The caller's delegate decides whether nested operations belong to a
        /// workflow step.
        /// </summary>
        private void SaveOperationDetails52(
            long newOperationId,
            SyncHistoryOperation oldOperation,
            SyncHistoryDbManager52 oldSyncHistoryManager,
            Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager newSyncHistoryDbManager,
            Func<long, string, IOperation, long> saveNestedOperationsFunc)
        {
            QcAttributeNameCollection refAttributes = this.GetUpdatedRefAttributes(oldOperation.Operation.OperationRequest);
            foreach (string refAttrName in refAttributes)
            {
                var refAttrValue = oldSyncHistoryManager.GetReferenceOperationValues(oldOperation.Id, refAttrName);
                newSyncHistoryDbManager.SaveReferenceOperationValues(newOperationId, refAttrName, refAttrValue);
            }

            var nestedOperations = this.GetNestedOperationsDescriptors(oldOperation.Operation.OperationRequest);
            foreach (var nestedOperation in nestedOperations)
            {
                // Nested values are read by the old operation's Id and the descriptor's Cookie.
                // The same cookie is passed on to the new store.
                var nestedOperationValues = oldSyncHistoryManager.GetNestedOperationValues(oldOperation.Id, nestedOperation.Cookie);
                foreach (SyncHistoryOperation nestedOperationValue in nestedOperationValues)
                {
                    long newNestedOperationId = saveNestedOperationsFunc(newOperationId, nestedOperation.Cookie, nestedOperationValue);
                    this.SaveOperationDetails52(newNestedOperationId, nestedOperationValue, oldSyncHistoryManager, newSyncHistoryDbManager, saveNestedOperationsFunc);
                }
            }
        }

        /// <summary>
        /// Same recursion as SaveOperationDetails52, extended to back-sync. Reference values are
        /// copied separately for the operation request and the back-sync request. Nested
        /// descriptors from both requests are combined and copied the same way.
        /// </summary>
        private void SaveOperationDetails53(
            long newOperationId,
            SyncHistoryOperation oldOperation,
            Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager oldSyncHistoryManager,
            Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager newSyncHistoryDbManager,
            Func<long, string, IOperation, long> saveNestedOperationsFunc)
        {
            QcAttributeNameCollection refAttributes = this.GetUpdatedRefAttributes(oldOperation.Operation.OperationRequest);
            foreach (string refAttrName in refAttributes)
            {
                var refAttrValue = oldSyncHistoryManager.GetReferenceOperationValues(oldOperation.Id, refAttrName, EmptyArray<PropertyFilter>.Instance, -1);
                newSyncHistoryDbManager.SaveReferenceOperationValues(newOperationId, refAttrName, refAttrValue);
            }

            QcAttributeNameCollection backSyncRefAttributes = this.GetUpdatedRefAttributes(oldOperation.Operation.BackSyncRequest);
            foreach (string refAttrName in backSyncRefAttributes)
            {
                var refAttrValue = oldSyncHistoryManager.GetBackSyncReferenceOperationValues(oldOperation.Id, refAttrName, EmptyArray<PropertyFilter>.Instance, -1);
                newSyncHistoryDbManager.SaveBackSyncReferenceOperationValues(newOperationId, refAttrName, refAttrValue);
            }

            // Descriptors from the operation request come first, then those from the back-sync
            // request. A null request adds none.
            var nestedOperations = this.GetNestedOperationsDescriptors(oldOperation.OperationRequest).Concat(this.GetNestedOperationsDescriptors(oldOperation.BackSyncRequest));
            foreach (var nestedOperation in nestedOperations)
            {
                var nestedOperationValues = oldSyncHistoryManager.GetNestedOperations(oldOperation.Id, nestedOperation.Cookie, EmptyArray<OperationPropertyFilter>.Instance, -1);
                foreach (SyncHistoryOperation nestedOperationValue in nestedOperationValues)
                {
                    long newNestedOperationId = saveNestedOperationsFunc(newOperationId, nestedOperation.Cookie, nestedOperationValue);
                    this.SaveOperationDetails53(newNestedOperationId, nestedOperationValue, oldSyncHistoryManager, newSyncHistoryDbManager, saveNestedOperationsFunc);
                }
            }
        }

        /// <summary>
        /// Returns a new empty collection for a null request or for request types other than
        /// Provision, Deprovision and Update, so callers can loop without checks.
        /// </summary>
        private QcAttributeNameCollection GetUpdatedRefAttributes(Request request)
        {
            if (request == null)
            {
                return new QcAttributeNameCollection();
            }
            else
            {
                switch (request.Type)
                {
                    case RequestType.Provision:
                        return request.AsProvisionRequest().UpdatedRefAttributes;
                    case RequestType.Deprovision:
                        return request.AsDeprovisionRequest().UpdatedRefAttributes;
                    case RequestType.Update:
                        return request.AsUpdateRequest().UpdatedRefAttributes;
                    default:
                        return new QcAttributeNameCollection();
                }
            }
        }

        /// <summary>
        /// Same selection as GetUpdatedRefAttributes, except that empty results are EmptyArray's
        /// shared instance rather than a new collection.
        /// </summary>
        private IList<NestedOperationsDescriptor> GetNestedOperationsDescriptors(Request request)
        {
            if (request == null)
            {
                return EmptyArray<NestedOperationsDescriptor>.Instance;
            }
            else
            {
                switch (request.Type)
                {
                    case RequestType.Provision:
                        return request.AsProvisionRequest().NestedOperations;
                    case RequestType.Update:
                        return request.AsUpdateRequest().NestedOperations;
                    case RequestType.Deprovision:
                        return request.AsDeprovisionRequest().NestedOperations;
                    default:
                        return EmptyArray<NestedOperationsDescriptor>.Instance;
                }
            }
        }

        /// <summary>
        /// Clears the new store for the pair ids and start time, creates the run with the
        /// configuration held by the run object, and copies its mapping operation results under the
        /// new run id.
        /// </summary>
        private void MigrateMappingRun50(SyncHistoryDbManager50 oldSyncHistoryManager, Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager newSyncHistoryDbManager, MappingSyncHistoryRun50 mappingRun)
        {
            newSyncHistoryDbManager.ClearMappingRun(mappingRun.LinkedConnectionsPairId, mappingRun.LinkedObjectTypesPairId, mappingRun.StartTime);
            long newMappingRunId = newSyncHistoryDbManager.CreateMappingRun(mappingRun, mappingRun.MappingRunConfiguration);

            var mappingOperationResults = oldSyncHistoryManager.GetMappingOperationResults(mappingRun.RunId);
            foreach (var mappingOperationResult in mappingOperationResults)
            {
                newSyncHistoryDbManager.SaveMappingOperationResult(newMappingRunId, mappingOperationResult);
            }
        }

        /// <summary>
        /// Same steps as MigrateMappingRun50, using the 51 reader and run type.
        /// </summary>
        private void MigrateMappingRun51(SyncHistoryDbManager51 oldSyncHistoryManager, Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager newSyncHistoryDbManager, MappingSyncHistoryRun51 mappingRun)
        {
            newSyncHistoryDbManager.ClearMappingRun(mappingRun.LinkedConnectionsPairId, mappingRun.LinkedObjectTypesPairId, mappingRun.StartTime);
            long newMappingRunId = newSyncHistoryDbManager.CreateMappingRun(mappingRun, mappingRun.MappingRunConfiguration);

            var mappingOperationResults = oldSyncHistoryManager.GetMappingOperationResults(mappingRun.RunId);
            foreach (var mappingOperationResult in mappingOperationResults)
            {
                newSyncHistoryDbManager.SaveMappingOperationResult(newMappingRunId, mappingOperationResult);
            }
        }

        /// <summary>
        /// Same steps as MigrateMappingRun51, reading through the 52 manager.
        /// </summary>
        private void MigrateMappingRun52(SyncHistoryDbManager52 oldSyncHistoryManager, Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager newSyncHistoryDbManager, MappingSyncHistoryRun51 mappingRun)
        {
            newSyncHistoryDbManager.ClearMappingRun(mappingRun.LinkedConnectionsPairId, mappingRun.LinkedObjectTypesPairId, mappingRun.StartTime);
            long newMappingRunId = newSyncHistoryDbManager.CreateMappingRun(mappingRun, mappingRun.MappingRunConfiguration);

            var mappingOperationResults = oldSyncHistoryManager.GetMappingOperationResults(mappingRun.RunId);
            foreach (var mappingOperationResult in mappingOperationResults)
            {
                newSyncHistoryDbManager.SaveMappingOperationResult(newMappingRunId, mappingOperationResult);
            }
        }

        /// <summary>
        /// Unlike the earlier variants, the run configuration is read from the old store by RunId
        /// rather than taken from the run object.
        /// </summary>
        private void MigrateMappingRun53(Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager oldSyncHistoryManager, Torritix.QuickConnect.SyncHistory.SyncHistoryDbManager newSyncHistoryDbManager, IMappingSyncHistoryRun mappingRun)
        {
            newSyncHistoryDbManager.ClearMappingRun(mappingRun.LinkedConnectionsPairId, mappingRun.LinkedObjectTypesPairId, mappingRun.StartTime);

            IMappingRunConfiguration mappingRunConfiguration = oldSyncHistoryManager.GetMappingRunConfiguration(mappingRun.RunId);
   
            long newMappingRunId = newSyncHistoryDbManager.CreateMappingRun(mappingRun, mappingRunConfiguration);

            var mappingOperationResults = oldSyncHistoryManager.GetMappingOperationResults(mappingRun.RunId, EmptyArray<PropertyFilter>.Instance, Guid.Empty, -1);
            foreach (var mappingOperationResult in mappingOperationResults)
            {
                newSyncHistoryDbManager.SaveMappingOperationResult(newMappingRunId, mappingOperationResult);
            }
        }

        /// <summary>
        /// Records the anchors before saving, so they are ready for the mapping and history steps.
        /// Dictionary.Add throws ArgumentException for an Id already present. In that case the
        /// connection is not saved, and the exception ends the import through StartMigration's
        /// handler.
        /// </summary>
        private void SaveConnection(IQcService qcService, Connection50 connection)
        {
            this.connectionsAnchors.Add(connection.Id, connection.UniqueIdAttributes);

            qcService.SaveConnection(connection);
            this.OnMigrationProgress(string.Format(connectionMigrated, connection.Name), MigrationMessageType.Information);
        }

        /// <summary>
        /// Saves through the service, then reports the workflow by its Name.
        /// </summary>
        private void SaveWorkflow(IQcService qcService, Workflow50 workflow)
        {
            qcService.SaveWorkflow(workflow);
            this.OnMigrationProgress(string.Format(workflowMigrated, workflow.Name), MigrationMessageType.Information);
        }

        /// <summary>
        /// Joins the outer message with the messages of the inner-exception chain, one per line. An
        /// inner message is dropped when it equals, ignoring case, the last message appended from
        /// the chain. Example: outer A, then inner B, b and C, gives A, B and C on three lines.
        /// Only consecutive repeats are removed, and the outer message is never compared.
        /// </summary>
        private static string BuildExceptionMessage(Exception ex)
        {
            string prevMessage = string.Empty;
            StringBuilder messageBuilder = new StringBuilder();
            messageBuilder.Append(ex.Message);
            for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
            {
                if (string.Equals(prevMessage, innerException.Message, StringComparison.OrdinalIgnoreCase) == false)
                {
                    messageBuilder.AppendLine();
                    messageBuilder.Append(innerException.Message);

                    prevMessage = innerException.Message;
                }
            }

            return messageBuilder.ToString();
        }

        /// <summary>
        /// Runs itemFunc on each item and advances a ContinuosItemController that reports progress
        /// through OnMigrationProgress. itemsCount comes from the caller's separate count query and
        /// is not checked against the number of items actually enumerated. On a stop the loop
        /// breaks and Complete is still called. On an exception, Fail receives the message chain
        /// and the exception is rethrown to StartMigration.
        /// </summary>
        private void ProcessContinuousItem<T>(string itemName, int itemsCount, IEnumerable<T> items, Action<T> itemFunc)
        {
            ContinuosItemController itemController = new ContinuosItemController(itemName, itemsCount, (item) => this.OnMigrationProgress(item));
            try
            {
                foreach (T item in items)
                {
                    if (this.shouldStop)
                    {
                        break;
                    }

                    itemFunc(item);
                    // Next is called only after itemFunc returns, so an item that threw is not
                    // counted.
                    itemController.Next();
                }

                itemController.Complete();
            }
            catch (Exception ex)
            {
                itemController.Fail(BuildExceptionMessage(ex));
                throw;
            }
        }

        #endregion Private methods
    }
}
