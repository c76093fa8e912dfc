using System.Collections.Generic;

namespace Torritix.QuickConnect.ConfigurationManagers
{
    using System;
    using System.Data;
    using System.Linq;
    using System.Xml.Serialization;

    using Torritix.QuickConnect.QcDbConnection;
    using Torritix.QuickConnect.QcProjects.ConfigurationVersioning;
    using Torritix.QuickConnect.QcProjects.Tables;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

    /// <summary>
    /// Describes the structure of the mapping schedules table
    /// </summary>
    internal class MappingScheduleTable : StorageTable
    {
        /// <summary>
        /// the column containing the id of the mapped connections pair
        /// </summary>
        public static readonly TableColumn LinkedConnectionsPairIdColumn = new TableColumn("linkedConnectionsPairId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);

        /// <summary>
        /// the column containing the id of the mapped object type pair
        /// </summary>
        public static readonly TableColumn LinkedObjectTypesPairIdColumn = new TableColumn("linkedObjectTypesPairId", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);

        /// <summary>
        /// the column containing the schedule configuration
        /// </summary>
        public static readonly TableColumn ScheduleConfigColumn = new TableColumn("scheduleConfig", "xml not null", SqlDbType.Xml);

        /// <summary>
        /// the column containing the schedule's state - identifies whether the schedule is active or stopped
        /// </summary>
        public static readonly TableColumn ScheduleStateColumn = new TableColumn("scheduleState", "bit", SqlDbType.Bit);

        /// <summary>
        /// the column identifying the id of the service on which the schedule should run
        /// </summary>
        public static readonly TableColumn RunOnServiceColumn = new TableColumn("runOnService", "uniqueidentifier not null", SqlDbType.UniqueIdentifier);

        /// <summary>
        /// Initializes a new instance of the <see cref="MappingScheduleTable"/> class.
        /// </summary>
        /// <param name="linkedConnectionsPairsTable">The linked connections pairs table.</param>
        public MappingScheduleTable(LinkedConnectionsPairsTable linkedConnectionsPairsTable)
            :
            base("mappingScheduleConfigurations")
        {
            this.Columns.AddColumn(LinkedConnectionsPairIdColumn);
            this.Columns.AddColumn(LinkedObjectTypesPairIdColumn);
            this.Columns.AddColumn(ScheduleConfigColumn);
            this.Columns.AddColumn(ScheduleStateColumn);
            this.Columns.AddColumn(RunOnServiceColumn);

            // The composite key allows at most one schedule per connections pair and object-types
            // pair; SaveMappingSchedule matches on the same two columns to choose between update
            // and insert.
            this.SetPrimaryKeyConstraint(
                string.Format("PK_{0}", this.TableName), 
                new[]
                    {
                        LinkedConnectionsPairIdColumn, 
                        LinkedObjectTypesPairIdColumn
                    });

            // Deleting a linked connections pair row cascades to its schedules, which is why
            // OnLinkedConnectionsPairDeleted only raises VersionChanged and deletes nothing
            // itself.
            this.ForeignKeys.Add(
                new TableForeignKey(
                    LinkedConnectionsPairIdColumn, 
                    linkedConnectionsPairsTable.TableName, 
                    LinkedConnectionsPairsTable.IdColumn, 
                    OnDeleteActions.CascadeDelete));
        }
    }

    /// <summary>
    /// Provides the functionality for managing the objects with mapping schedule configuration in QuickConnect DB
    /// </summary>
    public class MappingScheduleConfigManager : IMappingScheduleConfigManager, IVersioningItem
    {
        private readonly IQcDbConnectionProvider connectionProvider;        // the reference to the configuration provider

        /// <summary>
        /// Built from the pairs table held by LinkedConnectionsPairConfigManager so the foreign key
        /// names that table; that static field must be set before this type initialises.
        /// </summary>
        private static readonly MappingScheduleTable mappingScheduleTable = new MappingScheduleTable(LinkedConnectionsPairConfigManager.mappingConfigTable);       // the mapping schedules table

        /// <summary>
        /// Initializes a new instance of the <see cref="MappingScheduleConfigManager"/> class.
        /// </summary>
        /// <param name="connectionProvider">The reference to the configuration provider.</param>
        public MappingScheduleConfigManager(IQcDbConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }

        /// <summary>
        /// Gets the mapping schedule configuration, which is related to the specified pair of connections.
        /// </summary>
        /// <param name="connectionsPairId">The pair of connections id.</param>
        /// <param name="typesPairId">The related pair of object types id.</param>
        /// <returns>The schedule configuration, which is related to the specified pair of connections</returns>
        public MappingScheduleConfiguration GetMappingSchedule(Guid connectionsPairId, Guid typesPairId)
        {
            var filter = new ColumnFilter[] 
            { 
                new EqualColumnFilter(MappingScheduleTable.LinkedConnectionsPairIdColumn, connectionsPairId), 
                new EqualColumnFilter(MappingScheduleTable.LinkedObjectTypesPairIdColumn, typesPairId)
            };

            using (var dbConnection = this.connectionProvider.CreateDbConnection())
            {
                // The primary key allows at most one matching row; when there is none,
                // FirstOrDefault returns null.
                return dbConnection.Select(mappingScheduleTable.TableName, filter).Select(CreateScheduleConfiguration).FirstOrDefault();
            }
        }

        /// <summary>
        /// Save the mapping schedule configuration object to the corresponding table of the Configuration Database.
        /// </summary>
        /// <param name="scheduleConfig">Mapping schedule configuration</param>
        public void SaveMappingSchedule(MappingScheduleConfiguration scheduleConfig)
        {
            var tableRecord = new TableRecord(mappingScheduleTable.Columns);
            tableRecord.SetColumnValue(MappingScheduleTable.LinkedConnectionsPairIdColumn, scheduleConfig.LinkedConnectionsPairId);
            tableRecord.SetColumnValue(MappingScheduleTable.LinkedObjectTypesPairIdColumn, scheduleConfig.LinkedObjectTypesPairId);
            tableRecord.SetColumnValue(MappingScheduleTable.ScheduleConfigColumn, TimetableSerializer.GetXmlRepresentation(scheduleConfig.Settings.Timetable));
            // The state column is set only for active schedules; an inactive one leaves it unset,
            // and readers treat any non-null value as active.
            if (scheduleConfig.Settings.IsActive)
            {
                tableRecord.SetColumnValue(MappingScheduleTable.ScheduleStateColumn, true);
            }
            tableRecord.SetColumnValue(MappingScheduleTable.RunOnServiceColumn, scheduleConfig.Settings.ServiceIdToRun);

            var filter = new TableColumn[] 
            { 
                MappingScheduleTable.LinkedConnectionsPairIdColumn, 
                MappingScheduleTable.LinkedObjectTypesPairIdColumn
            };

            using (var dbConnection = this.connectionProvider.CreateDbConnection())
            {
                dbConnection.UpdateOrInsertTableRecord(mappingScheduleTable.TableName, tableRecord, filter);
            }

            // Raised after the connection is disposed, so handlers see the committed row.
            this.RaiseVersionChanged();
        }

        /// <summary>
        /// Enumerates all mapping schedule configurations contained within the Configuration DB.
        /// </summary>
        /// <returns>The collection of mapping schedule configurations.</returns>
        public MappingScheduleConfiguration[] GetAllMappingSchedules()
        {
            // An empty filter selects every row.
            return this.GetMappingSchedules(EmptyArray<ColumnFilter>.Instance);
        }

        /// <summary>
        /// Enumerates all active mapping schedule configurations, that ought to be executed on the specified QC Service.
        /// </summary>
        /// <returns>The collection of active mapping schedule configurations.</returns>
        public MappingScheduleConfiguration[] GetActiveMappingSchedules(Guid forServiceId)
        {
            // Both filters must match: only rows with a non-null state, for the given service.
            var filter = new ColumnFilter[] 
            { 
                new IsNotNullColumnFilter(MappingScheduleTable.ScheduleStateColumn),
                new EqualColumnFilter(MappingScheduleTable.RunOnServiceColumn, forServiceId)
            };

            return this.GetMappingSchedules(filter);
        }

        /// <summary>
        /// Represents an event triggered when there was a change in the mapping schedule configuration or version.
        /// </summary>
        public event Action VersionChanged;

        /// <summary>
        /// Event handler for deletion of a linked connections pair in the connection config manager
        /// </summary>
        /// <param name="connectionsPairId">The connections pair id.</param>
        internal void OnLinkedConnectionsPairDeleted(Guid connectionsPairId)
        {
            this.RaiseVersionChanged();
        }

        /// <summary>
        /// Event handler for change of a linked connections pair in the connection config manager
        /// </summary>
        /// <param name="dbConnection">QuickConnect database connection.</param>
        /// <param name="mappingConfig">The mapping config.</param>
        internal void OnLinkedConnectionsPairChanging(IQcDbConnection dbConnection, LinkedConnectionsPair mappingConfig)
        {
            // Runs on the caller's connection, before the pair change is stored, so deleting stale
            // schedules shares that connection.
            this.DeleteAbandonedScheduleConfigurations(mappingConfig, dbConnection);
        }

        /// <summary>
        /// Event handler for change of a linked connections pair in the connection config manager
        /// </summary>
        /// <param name="mappingConfig">The mapping config.</param>
        internal void OnLinkedConnectionsPairChanged(LinkedConnectionsPair mappingConfig)
        {
            this.RaiseVersionChanged();
        }

        /// <summary>
        /// Invoked when connections pair mapping configuration is changed to delete invalid schedule configurations
        /// </summary>
        /// <param name="mappingConfig">Connections pair mapping configuration.</param>
        /// <param name="dbConnection">Database connection.</param>
        private void DeleteAbandonedScheduleConfigurations(LinkedConnectionsPair mappingConfig, IQcDbConnection dbConnection)
        {
            // Capacity is one filter for the pair id plus one per remaining type pair. Example: a
            // pair with 3 type pairs gives 4 filters.
            var filter = new List<ColumnFilter>(1 + mappingConfig.LinkedObjectTypePairs.Count)
                             {
                                 new EqualColumnFilter(MappingScheduleTable.LinkedConnectionsPairIdColumn, mappingConfig.Id)
                             };
            // Each NotEqual filter keeps a still-mapped type pair out of the delete, so only
            // schedules for type pairs that were removed from this connections pair are deleted.
            // With no type pairs left, every schedule of the pair is deleted.
            foreach (LinkedObjectTypesPair linkedObjectTypesPair in mappingConfig.LinkedObjectTypePairs)
            {
                filter.Add(new NotEqualColumnFilter(MappingScheduleTable.LinkedObjectTypesPairIdColumn, linkedObjectTypesPair.Id));
            }

            dbConnection.DeleteFrom(mappingScheduleTable.TableName, filter.ToArray());
        }

        /// <summary>
        /// Gets the mapping schedules according to the given filter
        /// </summary>
        /// <param name="filter">The filter to be used to search for the mapping schedules.</param>
        /// <returns>The collection of mapping schedules which match the filter</returns>
        private MappingScheduleConfiguration[] GetMappingSchedules(ColumnFilter[] filter)
        {
            using (var dbConnection = this.connectionProvider.CreateDbConnection())
            {
                return dbConnection.Select(mappingScheduleTable.TableName, filter).Select(CreateScheduleConfiguration).ToArray();
            }
        }

        /// <summary>
        /// Domain specific creation of the configuration
        /// </summary>
        /// <param name="record">A reference to a record in the database</param>
        /// <returns>An instance of the configuration</returns>
        private static MappingScheduleConfiguration CreateScheduleConfiguration(IDataRecord record)
        {
            var linkedConnectionsPairId = (Guid)record[MappingScheduleTable.LinkedConnectionsPairIdColumn.Name];
            var linkedObjectTypesPairId = (Guid)record[MappingScheduleTable.LinkedObjectTypesPairIdColumn.Name];
            var activeStateIndicator = record[MappingScheduleTable.ScheduleStateColumn.Name];
            var scheduleSettings = new ScheduleSettings();
            // Any non-null state value counts as active, matching how SaveMappingSchedule writes
            // the column.
            if (activeStateIndicator != DBNull.Value)
            {
                scheduleSettings.IsActive = true;
            }

            scheduleSettings.ServiceIdToRun = (Guid)record[MappingScheduleTable.RunOnServiceColumn.Name];

            // The xml column is read back as a string and given to TimetableSerializer to rebuild
            // the concrete timetable type.
            var scheduleXml = (string)record[MappingScheduleTable.ScheduleConfigColumn.Name];
            scheduleSettings.Timetable = TimetableSerializer.CreateFromXmlString(scheduleXml);

            var config = new MappingScheduleConfiguration(
                linkedConnectionsPairId, 
                linkedObjectTypesPairId, 
                scheduleSettings);

            return config;
        }

        /// <summary>
        /// Raises the <see cref="VersionChanged"/> event.
        /// </summary>
        private void RaiseVersionChanged()
        {
            // Copying to a local first keeps a handler removed on another thread between the null
            // test and the call from causing a NullReferenceException.
            Action handler = this.VersionChanged;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
