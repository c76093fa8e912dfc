/*
 * Stores and loads the schedule of each pair of a linked connections pair and an object types pair
 * in the mappingScheduleConfigurations table. Each public call opens its own connection from the
 * provider, builds column filters or a TableRecord, and maps rows back through
 * CreateScheduleConfiguration, with the timetable kept as XML through TimetableSerializer. A null
 * scheduleState marks an inactive schedule: saving gives the column a value only for active
 * schedules, and loading treats any non-null value as active. Saves and linked connections pair
 * changes raise VersionChanged for listeners.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using JalneBex.Common;
using JalneBex.Common.Configuration;
using JalneBex.QcDbConnection;
using JalneBex.QcProjects.ConfigurationVersioning;
using JalneBex.QcProjects.Tables;
using JalneBex.Scheduling;

namespace JalneBex.ConfigurationManagers
{
    internal class MappingScheduleConfigManager:IMappingScheduleConfigManager, IVersioningItem
    {
        public MappingScheduleConfigManager(IQcDbConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }

        #region public members

        /// <summary>
        /// Both ids must match, since the filters combine with AND as noted in
        /// GetActiveMappingSchedules. FirstOrDefault gives null when the pair has no schedule, and
        /// it runs inside the using block so the row is read before the connection is disposed.
        /// </summary>
        public MappingScheduleConfiguration GetMappingSchedule(Guid connectionsPairId, Guid typesPairId)
        {

            var filter = new ColumnFilter[]
            {
                new EqualColumnFilter(MappingScheduleTable.LinkedConnectionsPairIdColumn, connectionsPairId),
                new EqualColumnFilter(MappingScheduleTable.LinkedObjectTypesPairIdColumn, typesPairId)
            };

            using(var connection = connectionProvider.CreateDbConnection())
            {
                return connection.Select(mappingScheduleTable.TableName, filter)
                    .Select(CreateScheduleConfiguration)
                    .FirstOrDefault();
            }
        }

        public void SaveMappingSchedule(MappingScheduleConfiguration scheduleConfig)
        {
            var record = new TableRecord(mappingScheduleTable.Columns);

            record.SetColumnValue(MappingScheduleTable.LinkedConnectionsPairIdColumn, scheduleConfig.LinkedConnectionsPairId);
            record.SetColumnValue(MappingScheduleTable.LinkedObjectTypesPairIdColumn, scheduleConfig.LinkedObjectTypesPairId);
            // The timetable is stored as XML text, and loading picks the timetable class from its
            // scheduleType attribute, so writing and reading must both go through
            // TimetableSerializer.
            record.SetColumnValue(MappingScheduleTable.ScheduleConfigColumn, TimetableSerializer.GetXmlRepresentation(scheduleConfig.Settings.Timetable));

            // Null value in the database means the schedule is deactivated
            if( scheduleConfig.Settings.IsActive)
            {
                record.SetColumnValue(MappingScheduleTable.ScheduleStateColumn, true);
            }

            record.SetColumnValue(MappingScheduleTable.RunOnServiceColumn, scheduleConfig.Settings.ServiceIdToRun);

            // The connections pair id and the types pair id together identify the row being
            // updated.
            var updateKeys = new TableColumn[]
                {
                    MappingScheduleTable.LinkedConnectionsPairIdColumn,
                    MappingScheduleTable.LinkedObjectTypesPairIdColumn
                };

            using (var connection = connectionProvider.CreateDbConnection())
            {
                connection.UpdateOrInsertTableRecord(
                        mappingScheduleTable.TableName,
                        record,
                        updateKeys
                    );
            }

            // Raised only after the write returns, so listeners are not told if
            // UpdateOrInsertTableRecord throws.
            RaiseVersionChanged();

        }

        public MappingScheduleConfiguration[] GetAllMappingSchedules()
        {
            // An empty filter array selects every row, active or not.
            return GetMappingSchedules(EmptyArray<ColumnFilter>.Instance);
        }

        /// <summary>
        /// Inactive rows are skipped even when they are set to run on forServiceId.
        /// </summary>
        public MappingScheduleConfiguration[] GetActiveMappingSchedules(Guid forServiceId)
            {
                var filter = new ColumnFilter[]
                {
                    // isActive = NOT IS_NULL(scheduleState)
                    new IsNotNullColumnFilter(MappingScheduleTable.ScheduleStateColumn),
                    // AND runOnServiceId=<param id>
                    new EqualColumnFilter(MappingScheduleTable.RunOnServiceColumn, forServiceId)
                };
                return GetMappingSchedules(filter);
            }

        public event Action VersionChanged;

        #endregion

        #region internal members

        /// <summary>
        /// Nothing is deleted here, because the cascade foreign key in MappingScheduleTable removes
        /// the schedule rows with their connections pair, so only listeners need telling.
        /// </summary>
        internal void OnLinkedConnectionsPairDeleted(Guid connectionsPairId)
        {
            RaiseVersionChanged();
        }

        /// <summary>
        /// Uses the connection passed in instead of opening one from the provider.
        /// </summary>
        internal void OnLinkedConnectionsPairChanging(IQcDbConnection dbConnection, LinkedConnectionsPair mappingConfig)
        {
            DeleteAbandonedScheduleConfigurations(mappingConfig, dbConnection);
        }

        internal void OnLinkedConnectionsPairChanged(LinkedConnectionsPair mappingConfig)
        {
            RaiseVersionChanged();
        }

        #endregion

        #region private member

        /// <summary>
        /// Deletes this connections pair's rows whose types pair id matches none of its current
        /// type pairs. For example, with pairs A and B the filters read connectionsPairId = Id AND
        /// typesPairId &lt;&gt; A AND typesPairId &lt;&gt; B, so a row for C is dropped while rows
        /// for A and B stay. With no type pairs only the first filter remains, and every schedule
        /// of the pair is deleted.
        /// </summary>
        private void DeleteAbandonedScheduleConfigurations(
            LinkedConnectionsPair mappingConfig, 
            IQcDbConnection dbConnection)
        {
            var filter = new List<ColumnFilter>( 1 + mappingConfig.LinkedObjectTypePairs.Count);

            filter.Add(new EqualColumnFilter(MappingScheduleTable.LinkedConnectionsPairIdColumn, mappingConfig.Id));

            foreach( var pair in mappingConfig.LinkedObjectTypePairs)
            {
                filter.Add(new NotEqualColumnFilter(MappingScheduleTable.LinkedObjectTypesPairIdColumn, pair.Id));
            }

            dbConnection.DeleteFrom(mappingScheduleTable.TableName, filter.ToArray());
        }

        private MappingScheduleConfiguration[] GetMappingSchedules(ColumnFilter[] filter)
        {
            using (var connection = connectionProvider.CreateDbConnection())
            {
                var schedules = connection.Select(mappingScheduleTable.TableName, filter);

                // ToArray runs inside the using block so all rows are mapped before the connection
                // is disposed.
                return schedules
                    .Select(CreateScheduleConfiguration)
                    .ToArray();
            }
        }

        /// <summary>
        /// Only null versus non-null is checked for scheduleState, so a stored false bit still
        /// counts as active. The Guid and string casts rely on those columns being declared not
        /// null.
        /// </summary>
        private static MappingScheduleConfiguration CreateScheduleConfiguration(IDataRecord record)
        {
            var connectionsPairId = (Guid)record[MappingScheduleTable.LinkedConnectionsPairIdColumn.Name];
            var objectPairId = (Guid)record[MappingScheduleTable.LinkedObjectTypesPairIdColumn.Name];

            var settings = new ScheduleSettings();

            // Null value in the database means the schedule is deactivated
            if( record[MappingScheduleTable.ScheduleStateColumn.Name] != DBNull.Value)
            {
                settings.IsActive = true;
            }

            settings.ServiceIdToRun = (Guid)record[MappingScheduleTable.RunOnServiceColumn.Name];
            settings.Timetable = TimetableSerializer.CreateFromXmlString((string)record[MappingScheduleTable.ScheduleConfigColumn.Name]);
            
            var config = new MappingScheduleConfiguration(connectionsPairId, objectPairId, settings);
            return config;
        }

        private void RaiseVersionChanged()
        {
            if( VersionChanged != null) VersionChanged();
        }

        #endregion

        #region private fields

        private readonly IQcDbConnectionProvider connectionProvider;
        /// <summary>
        /// Shared by all instances and built from LinkedConnectionsPairConfigManager's table, whose
        /// name the foreign key uses.
        /// </summary>
        private static readonly MappingScheduleTable mappingScheduleTable = 
            new MappingScheduleTable(LinkedConnectionsPairConfigManager.mappingConfigTable);

        #endregion
    }
}
