/*
 * Stores LinkedConnectionsPair configurations as XML text, one table row per Id, and opens a fresh
 * connection from the provider for each call. Reads select the config column and turn each row
 * back into an object through CreateLinkedConnectionsPair. Writes store the Id and
 * XmlRepresentation of the pair. Saving and deleting also notify the schedule manager. On save,
 * OnLinkedConnectionsPairChanging runs inside the transaction on the same connection, and
 * OnLinkedConnectionsPairChanged runs after the connection is closed. On delete,
 * OnLinkedConnectionsPairDeleted runs after the row is removed.
 */
using System;
using System.Data;
using System.Linq;
using JalneBex.Common;
using JalneBex.Common.Configuration;
using JalneBex.QcDbConnection;
using JalneBex.QcProjects.Tables;

namespace JalneBex.ConfigurationManagers
{
    internal class LinkedConnectionsPairConfigManager : ILinkedConnectionsPairConfigManager
    {
        /// <summary>
        /// Static, so every instance shares one table description. It supplies the table name and
        /// the column list used to build records.
        /// </summary>
        internal static readonly LinkedConnectionsPairsTable mappingConfigTable = new LinkedConnectionsPairsTable();
        private readonly IQcDbConnectionProvider connectionProvider;
        private readonly MappingScheduleConfigManager scheduleManager;

        public LinkedConnectionsPairConfigManager(IQcDbConnectionProvider connectionProvider,
                                                  MappingScheduleConfigManager scheduleManager)
        {
            this.connectionProvider = connectionProvider;
            this.scheduleManager = scheduleManager;
        }

        public void DeleteLinkedConnectionsPair(Guid id)
        {
            using (var connection = connectionProvider.CreateDbConnection())
            {
                connection.DeleteFrom(mappingConfigTable.TableName,
                    new EqualColumnFilter(LinkedConnectionsPairsTable.IdColumn, id));
            }
            // Runs after the using block, so it is reached only if DeleteFrom returns without
            // throwing. Whether a row with this id existed is not checked.
            scheduleManager.OnLinkedConnectionsPairDeleted(id);
        }

        public LinkedConnectionsPair[] EnumerateLinkedConnectionsPairs()
        {
            using (var connection = connectionProvider.CreateDbConnection())
            {
                var xmls = connection.Select(mappingConfigTable.TableName,
                    LinkedConnectionsPairsTable.LinkedConnectionsPairConfigColumn);
                // ToArray reads and parses every row while the connection is still open. The using
                // block disposes the connection right after the return.
                var cfg = xmls.Select(CreateLinkedConnectionsPair).ToArray();
                return cfg;
            }
        }

        public LinkedConnectionsPair GetLinkedConnectionsPairById(Guid id)
        {
            using (var connection = connectionProvider.CreateDbConnection())
            {
                // FirstOrDefault returns the default value, null for a reference type, when no row
                // has this id.
                var pair = connection
                    .Select(mappingConfigTable.TableName,
                            LinkedConnectionsPairsTable.LinkedConnectionsPairConfigColumn,
                            new EqualColumnFilter(LinkedConnectionsPairsTable.IdColumn, id))
                    .Select(CreateLinkedConnectionsPair)
                    .FirstOrDefault();
                return pair;
            }
        }

        public void SaveLinkedConnectionsPair(LinkedConnectionsPair mappingConfig)
        {
            var record = new TableRecord(mappingConfigTable.Columns);
            record.SetColumnValue(LinkedConnectionsPairsTable.IdColumn, mappingConfig.Id);
            record.SetColumnValue(LinkedConnectionsPairsTable.LinkedConnectionsPairConfigColumn,
                                  mappingConfig.XmlRepresentation);
            using (var connection = connectionProvider.CreateDbConnection())
            using (var transaction = connection.BeginTransaction())
            {
                // IdColumn is passed as the column that identifies which row to update.
                connection.UpdateOrInsertTableRecord(
                        mappingConfigTable.TableName, record, LinkedConnectionsPairsTable.IdColumn);
                // The hook gets the open connection and runs before Commit, so its database work
                // shares this transaction. If it throws, Commit is never reached.
                scheduleManager.OnLinkedConnectionsPairChanging(connection, mappingConfig);
                transaction.Commit();
            }
            // Called only after Commit returned and the connection was disposed, so it is skipped
            // when any earlier step throws.
            scheduleManager.OnLinkedConnectionsPairChanged(mappingConfig);
        }

        private static LinkedConnectionsPair CreateLinkedConnectionsPair(IDataRecord record)
        {
            // If the column holds DBNull, the string cast throws InvalidCastException.
            var configXml = (string)record[LinkedConnectionsPairsTable.LinkedConnectionsPairConfigColumn.Name];
            return XmlTools.CreateFromXmlString<LinkedConnectionsPair>(configXml);
        }
    }
}
