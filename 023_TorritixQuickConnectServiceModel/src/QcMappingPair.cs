using System;
using Torritix.QuickConnect.ServiceModel.Internal;


namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Holds information about an object type mapping between two connections.
    /// </summary>
    public class QcMappingPair : IQcMappingPair
    {
        /// <summary>
        /// Both pairs are held by reference, so rule edits made through this object change the
        /// configuration that SaveConfiguration sends.
        /// </summary>
        private readonly LinkedConnectionsPair linkedConnectionsPair;
        private readonly LinkedObjectTypesPair linkedObjectTypesPair;
        private readonly QcService qcService;

        private readonly QcSharedMappingSettingsHolder sharedMappingSettingsHolder;
        private QcSharedMappingSettingsCollection sharedMappingSettings;
        private QcScheduleSettings qcScheduleSettings;

        /// <summary>
        /// Initializes a new instance of the QcMappingPair class.
        /// </summary>
        internal QcMappingPair(QcService qcService, LinkedConnectionsPair linkedConnectionsPair, LinkedObjectTypesPair linkedObjectTypesPair)
        {
            this.qcService = qcService;
            this.linkedConnectionsPair = linkedConnectionsPair;
            this.linkedObjectTypesPair = linkedObjectTypesPair;

            // The holder is created eagerly because CreateNewSharedMappingSettings and the
            // internal SharedMappingSettingsHolder property need it, while the settings collection
            // and schedule are created only on first access.
            this.sharedMappingSettingsHolder = new QcSharedMappingSettingsHolder(qcService, this);
        }

        /// <summary>
        /// Gets the source connection ID.
        /// </summary>
        public Guid ConnectionId1
        {
            get { return this.linkedObjectTypesPair.Connection1Id; }
        }

        /// <summary>
        /// Gets the target connection ID.
        /// </summary>
        public Guid ConnectionId2
        {
            get { return this.linkedObjectTypesPair.Connection2Id; }
        }

        /// <summary>
        /// Gets the mapping rules for the object type.
        /// </summary>
        public MappingRuleCollection MappingRules
        {
            get { return this.linkedObjectTypesPair.MappingRules; }
        }

        /// <summary>
        /// Gets the collection of settings for sharing an object type between connections.
        /// </summary>
        public QcSharedMappingSettingsCollection SharedMappingSettings
        {
            get
            {
                // Lazily created on first access, so the same collection instance is returned on
                // every later call.
                if (this.sharedMappingSettings == null)
                {
                    this.sharedMappingSettings = new QcSharedMappingSettingsCollection(this);
                }
                return this.sharedMappingSettings;
            }
        }

        /// <summary>
        /// Gets the current schedule settings for the mapping.
        /// </summary>
        public QcScheduleSettings ScheduleSettings
        {
            // The schedule is built only on first access; until then SaveConfiguration skips
            // saving a schedule.
            get { return this.qcScheduleSettings ?? (this.qcScheduleSettings = new QcScheduleSettings(qcService, this.linkedConnectionsPair.Id, this.linkedObjectTypesPair.Id)); }
        }

        IQcScheduleSettings IQcMappingPair.ScheduleSettings
        {
            get { return this.ScheduleSettings; }
        }

        /// <summary>
        /// Creates a new mapping rule with no values set.
        /// </summary>
        /// <returns>Newly created mapping rule.</returns>
        public MappingRule CreateNewMappingRule()
        {
            return new MappingRule(this.linkedObjectTypesPair);
        }

        /// <summary>
        /// Creates a new mapping condition with no values set.
        /// </summary>
        /// <returns>Newly created mapping condition.</returns>
        public MappingCondition CreateNewMappingCondition()
        {
            return new MappingCondition(this.linkedObjectTypesPair);
        }

        /// <summary>
        /// Creates a new settings for sharing an object type between connections.
        /// </summary>
        /// <param name="sharedMappingPair">The pair of connections for the settings</param>
        /// <remarks>The sharing settings can apply either to the current mapping pair or to the inverse one.
        /// This SharedMappingSettings collection of this mapping pair will contain settings which specify the object type on the source connection as shared.
        /// To create settings which share an object type on the current mapping pair use QcSharedMappingSettings.CreateNewSharedMappingSettings instead.</remarks>
        public QcSharedMappingSettings CreateNewSharedMappingSettings(QcMappingPair sharedMappingPair)
        {
            return this.sharedMappingSettingsHolder.CreateNewSharedMappingSettings(sharedMappingPair);
        }

        IQcSharedMappingSettings IQcMappingPair.CreateNewSharedMappingSettings(IQcMappingPair sharedMappingPair)
        {
            // The cast throws InvalidCastException if the interface is implemented by a type other
            // than QcMappingPair.
            return CreateNewSharedMappingSettings((QcMappingPair)sharedMappingPair);
        }

        /// <summary>
        /// Gets the type of objects for the connection.
        /// </summary>
        /// <param name="connectionId">The connection which contains the object type.</param>
        /// <returns>Name of the object type.</returns>
        /// <remarks>It is an error to request an object type of an unrelated connection.</remarks>
        public string GetObjectType(Guid connectionId)
        {
            // The indexer is keyed by connection ID, so only the two IDs of this pair are valid
            // keys.
            return this.linkedObjectTypesPair.ObjectType[connectionId];
        }

        /// <summary>
        /// Returns the object which is mapped from the specified source object.
        /// </summary>
        /// <param name="sourceObject">The linking key of the object</param>
        /// <param name="sourceConnectionId">The ID of the connection which hosts the source object</param>
        /// <returns>The mapped object</returns>
        /// <exception cref="ServiceModelException">If the specified object is still being processed.</exception>
        public UnifiedConnectorModel.SystemEntry GetMappedObject(UnifiedConnectorModel.SystemEntry sourceObject, Guid sourceConnectionId)
        {
            // Calls go through the service client with the linked connections pair ID taken from
            // the object types pair, not from the connections pair field.
            return this.qcService.QcServiceClient.GetMappedObject(this.linkedObjectTypesPair.LinkedConnectionsPairId, this.linkedObjectTypesPair.Id, sourceObject, sourceConnectionId);
        }

        /// <summary>
        /// Starts a QuickConnect run in Live mode on the specific mapping pair.
        /// </summary>
        /// <returns>The ID of the run</returns>
        public long Run()
        {
            // The third argument is the Live flag: true here starts a Live run, TestRun passes
            // false.
            return this.qcService.QcServiceClient.StartMappingRun(this.linkedObjectTypesPair.LinkedConnectionsPairId, this.linkedObjectTypesPair.Id, true);
        }

        /// <summary>
        /// Starts a QuickConnect run in Test mode on the specific mapping pair.
        /// </summary>
        /// <returns>The ID of the run</returns>
        public long TestRun()
        {
            return this.qcService.QcServiceClient.StartMappingRun(this.linkedObjectTypesPair.LinkedConnectionsPairId, this.linkedObjectTypesPair.Id, false);
        }

        /// <summary>
        /// Stops a running QuickConnect run.
        /// </summary>
        /// <param name="runId">The ID of the run.</param>
        /// <exception cref="ServiceModelException">If the specified run is not in Running state.</exception>
        /// <remarks>This method cannot be used to stop testing sessions. Use QcService.GetTestService to stop a testing session.</remarks>
        public void StopRun(long runId)
        {
            qcService.QcServiceClient.StopMappingRun(runId);
        }

        /// <summary>
        /// Commits the import operations made by a run.
        /// </summary>
        /// <param name="runId">The ID of the run.</param>
        /// <exception cref="ServiceModelException">If the run was executed in Test mode.</exception>
        /// <remarks>Some providers might not support commiting changes. For those providers this method will be no-op.</remarks>
        public void CommitRun(long runId)
        {
            // Runs are identified only by ID, so a run ID from any mapping pair can be stopped or
            // committed through this object.
            qcService.QcServiceClient.CommitMappingRun(runId);
        }

        /// <summary>
        /// Save the pair to QuickConnect.
        /// </summary>
        public void SaveConfiguration()
        {
            // The connections pair is saved first, then the schedule; the schedule is saved
            // separately and only if ScheduleSettings was accessed on this instance.
            this.qcService.QcServiceClient.SaveLinkedConnectionsPair(this.linkedConnectionsPair);

            if (this.qcScheduleSettings != null)
            {
                // The schedule configuration is built from the current pair IDs at save time
                // rather than from values cached when the schedule was created.
                this.qcService.QcServiceClient.SaveMappingSchedule(this.qcScheduleSettings.GetMappingScheduleConfiguration(this.linkedConnectionsPair.Id, this.linkedObjectTypesPair.Id));
            }
        }

        internal LinkedObjectTypesPair LinkedObjectTypesPair
        {
            get { return this.linkedObjectTypesPair; }
        }

        internal QcSharedMappingSettingsHolder SharedMappingSettingsHolder
        {
            get { return this.sharedMappingSettingsHolder; }
        }
    }
}
