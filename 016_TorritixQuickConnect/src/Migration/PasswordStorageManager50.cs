/*
 * Reads the password operation history kept in the ps_OperationHistory table and turns each row
 * into a PasswordOperationHistoryEntry. Rows are streamed in ascending applyTime order through a
 * lazy iterator that opens its own connection on first use and disposes it when enumeration ends.
 * The two xml columns are parsed into SystemEntry objects with SystemEntryPre51XmlConverter.
 * Object ids are built from the caller's anchor map, with Guid.Empty used for connections the map
 * lacks.
 */
namespace Torritix.QuickConnect.Migration
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Torritix.QuickConnect.Migration.XmlConvertation;
    using Torritix.QuickConnect.QcDbConnection;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UnifiedConnectorModel;
    using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

    public class PasswordStorageManager50
    {
        /// <summary>
        /// Supplies a fresh connection for each count and for each enumeration of the history.
        /// </summary>
        private IQcDbConnectionProvider executionConnectionProvider;

        private readonly PasswordOperationHistoryTable50 operationHistoryTable = new PasswordOperationHistoryTable50();

        public PasswordStorageManager50(
            IQcDbConnectionProvider executionConnectionProvider)
        {
            this.executionConnectionProvider = executionConnectionProvider;
        }

        /// <summary>
        /// Opens and disposes its own connection, so it can run while a history enumeration holds
        /// another one.
        /// </summary>
        public int AllHistoryEntriesCount()
        {
            using (var conn = executionConnectionProvider.CreateDbConnection())
            {
                return conn.SelectCount(operationHistoryTable.TableName);
            }
        }

        /// <summary>
        /// All password history entries, oldest first, read while the caller enumerates; object
        /// ids are built with the anchors of the imported connections.
        /// </summary>
        public IEnumerable<IOperationResult> FindAllHistoryEntries(Dictionary<Guid, QcAttributeNameCollection> connectionsAnchors)
        {
            // Built once per call; it keeps a reference to connectionsAnchors, so anchors added to
            // the map before a row is read still affect that row.
            var converter = GetTableRecordToPasswordOperationHistoryConverter(connectionsAnchors);
            // Nothing is read until the caller enumerates, and each new enumeration opens a new
            // connection and runs the query again.
            return YieldFromConnection(() => executionConnectionProvider.CreateDbConnection(),
                conn => conn.Select(operationHistoryTable.TableName, PasswordOperationHistoryTable50.ApplyTimeColumn, OrderBy.Asc).Select(record => converter(record)));
        }

        private static Converter<IDataRecord, IOperationResult> GetTableRecordToPasswordOperationHistoryConverter(
            Dictionary<Guid, QcAttributeNameCollection> connectionsAnchors)
        {
            return record =>
            {
                // These direct casts throw if a column returns a database null.
                var sourceConnId = (Guid)record[PasswordOperationHistoryTable50.SourceConnectionIdColumn.Name];
                var targetConnId = (Guid)record[PasswordOperationHistoryTable50.TargetConnectionIdColumn.Name];

                var sourceObj = XmlTools.ReadInOuterScope<SystemEntry>(
                    (string)record[PasswordOperationHistoryTable50.SourceObjectColumn.Name], new SystemEntry(),
                    SystemEntryPre51XmlConverter.Convert);
                var targetObj = XmlTools.ReadInOuterScope<SystemEntry>(
                    (string)record[PasswordOperationHistoryTable50.TargetObjectColumn.Name], new SystemEntry(),
                    SystemEntryPre51XmlConverter.Convert);

                // The stored inputId is negated, so 42 becomes -42; an object id is built only
                // when its connection appears in connectionsAnchors.
                return new PasswordOperationHistoryEntry
                {
                    InputId = -((long)record[PasswordOperationHistoryTable50.InputIdColumn.Name]),
                    OriginalUtcTime = (DateTime)record[PasswordOperationHistoryTable50.OriginalUtcTimeColumn.Name],
                    OperationTime = (DateTime)record[PasswordOperationHistoryTable50.ApplyTimeColumn.Name],
                    SourceConnectionId = sourceConnId,
                    TargetConnectionId = targetConnId,
                    SourceObject = sourceObj,
                    TargetObject = targetObj,
                    SourceObjectId = connectionsAnchors.ContainsKey(sourceConnId) ? AnchorBuilder.CreateAnchor(sourceObj, connectionsAnchors[sourceConnId]) : Guid.Empty,
                    TargetObjectId = connectionsAnchors.ContainsKey(targetConnId) ? AnchorBuilder.CreateAnchor(targetObj, connectionsAnchors[targetConnId]) : Guid.Empty,
                    IsFailed = (bool)record[PasswordOperationHistoryTable50.IsFailedColumn.Name],
                    ErrorMessage = ReadObjectColumnValue<string>(record, PasswordOperationHistoryTable50.RunResultsColumn.Name) ?? string.Empty,
                    ServiceId = (Guid)record[PasswordOperationHistoryTable50.ServiceIdColumn.Name],
                    ServiceName = ReadObjectColumnValue<string>(record, PasswordOperationHistoryTable50.ServiceNameColumn.Name) ?? string.Empty
                };
            };
        }

        /// <summary>
        /// Looks up the column by name and returns null for a database null, which callers turn
        /// into an empty string; otherwise it casts the value to T.
        /// </summary>
        private static T ReadObjectColumnValue<T>(IDataRecord reader, string columnName) where T : class
        {
            int ordinal = reader.GetOrdinal(columnName);
            return reader.IsDBNull(ordinal) ? null : (T)reader[ordinal];
        }

        /// <summary>
        /// As an iterator, this runs connFunc on the first MoveNext. The using block disposes the
        /// connection when the loop finishes or when the caller disposes the enumerator early, for
        /// example after a break in foreach.
        /// </summary>
        private static IEnumerable<T> YieldFromConnection<T>(Func<IQcDbConnection> connFunc, Func<IQcDbConnection, IEnumerable<T>> enumerateFunc)
        {
            using (IQcDbConnection conn = connFunc())
            {
                foreach (T item in enumerateFunc(conn))
                {
                    yield return item;
                }
            }
        }
    }
}
