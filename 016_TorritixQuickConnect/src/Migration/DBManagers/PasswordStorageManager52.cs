using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.Migration.DBManagers;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.QcProjects.QcPasswordService.Tables;
using System.Data;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using System.Xml.Serialization;
namespace Torritix.QuickConnect.Migration.DBManagers
{
    /// <summary>
    /// Data base manager part of the v5.2 migration code
    /// </summary>
    internal class PasswordStorageManager52
    {
        /// <summary>
        /// table containing Input table
        /// </summary>
        private readonly InputTable inputTable = new InputTable();

        /// <summary>
        /// table containing data about password operations
        /// </summary>
        private readonly PasswordOperationTable operationTable = new PasswordOperationTable();

        /// <summary>
        /// table containing configuration data per managed domain
        /// </summary>
        private readonly ConfigurationTable configurationTable = new ConfigurationTable();

        /// <summary>
        /// configuration connections
        /// </summary>
        private IQcDbConnectionProvider configurationConnectionProvider;

        /// <summary>
        /// execution connections
        /// </summary>
        private IQcDbConnectionProvider executionConnectionProvider;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="configurationConnectionProvider"></param>
        /// <param name="executionConnectionProvider"></param>
        public PasswordStorageManager52(IQcDbConnectionProvider configurationConnectionProvider, IQcDbConnectionProvider executionConnectionProvider)
        {
            this.configurationConnectionProvider = configurationConnectionProvider;
            this.executionConnectionProvider = executionConnectionProvider;
        }

        /// <summary>
        /// stores a configuration entry to database
        /// </summary>
        /// <param name="rule"></param>
        public void SaveConfigurationEntry(PasswordSynchronizationRule52 rule)
        {
            // Each call opens its own connection and disposes it before returning.
            using (var conn = this.configurationConnectionProvider.CreateDbConnection())
            {
                var converter = GetPasswordSyncRuleToTableRecordConverter(this.configurationTable);
                // The row is matched on the rule id column, so saving a rule whose Id already
                // exists replaces that row rather than adding a second one.
                conn.UpdateOrInsertTableRecord(this.configurationTable.TableName, converter(rule), new TableColumn[]
                                                                                               {
                                                                                                   ConfigurationTable.RuleIdColumn
                                                                                               });
            }
        }

        /// <summary>
        /// deletes an entry by id
        /// </summary>
        /// <param name="ruleId"></param>
        public void DeleteConfigurationEntry(Guid ruleId)
        {
            using (var conn = this.configurationConnectionProvider.CreateDbConnection())
            {
                // Guid.ToString() gives the hyphenated 36-character form, for example
                // 00000000-0000-0000-0000-000000000000.
                var query = string.Format("delete from [{0}] where ruleId = '{1}'",
                    this.configurationTable.TableName, ruleId.ToString());
                conn.ExecuteNonQuery(query);
            }
        }

        /// <summary>
        /// enumerates the stored rules; the connection stays open while the caller enumerates
        /// </summary>
        public IEnumerable<PasswordSynchronizationRule52> GetConfigurationEntries()
        {
            return YieldFromConnection(() => this.configurationConnectionProvider.CreateDbConnection(), this.EnumerateConfigurationEntries);
        }

        /// <summary>
        /// return a converter class
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        private static Converter<PasswordSynchronizationRule52, TableRecord> GetPasswordSyncRuleToTableRecordConverter(
            ConfigurationTable table)
        {
            return (entry) =>
            {
                // The record is built over all table columns, but only the id and the XML are set
                // here.
                var record = new TableRecord(table.Columns);
                record.SetColumnValue(ConfigurationTable.RuleIdColumn, entry.Id);
                // The whole rule is stored as one XML string, and reading it back relies on the
                // same serializer.
                record.SetColumnValue(ConfigurationTable.RuleColumn, XmlTools.GetXmlRepresentation(entry));
                return record;
            };

        }

        /// <summary>
        /// returns a converter to password synchronization rule
        /// </summary>
        /// <returns></returns>
        private static Converter<IDataRecord, PasswordSynchronizationRule52> GetTableRecordToPasswordSyncRuleConverter()
        {
            return (record) =>
            {
                // The column value is cast directly to string, so a database null in the rule
                // column throws instead of yielding a null rule. The XML must deserialize back to
                // PasswordSynchronizationRule52.
                return XmlTools.CreateFromXmlString<PasswordSynchronizationRule52>((string)record[ConfigurationTable.RuleColumn.Name]);
            };

        }

        /// <summary>
        /// yield from connection
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="connFunc"></param>
        /// <param name="enumerateFunc"></param>
        /// <returns></returns>
        private static IEnumerable<T> YieldFromConnection<T>(Func<IQcDbConnection> connFunc, Func<IQcDbConnection, IEnumerable<T>> enumerateFunc)
        {
            // The connection opens only when enumeration starts, not when this method is called,
            // and is disposed when the foreach ends or the enumerator is disposed. A caller that
            // stops iterating without disposing the enumerator leaves the connection open.
            using (var conn = connFunc())
            {
                foreach (var i in enumerateFunc(conn))
                {
                    yield return i;
                }

            }
        }

        /// <summary>
        /// enumerates all synchronization rules
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        private IEnumerable<PasswordSynchronizationRule52> EnumerateConfigurationEntries(IQcDbConnection conn)
        {

            var query = string.Format("select * from [{0}]",
                this.configurationTable.TableName);

            var converter = GetTableRecordToPasswordSyncRuleConverter();

            // Select is lazy, so rows are read and deserialized only while the caller enumerates.
            // The connection must still be open then, which is why this is meant to run inside
            // YieldFromConnection.
            return conn.GetQueryResult(query).Select(record => converter(record));
        }



    }
}
