/*
 * Reads password operation history rows through a database connection provider and maps each row
 * to a PasswordOperationHistoryEntry. FindAllHistoryEntries is lazy. The generic iterator opens a
 * connection only when enumeration starts and passes it to the instance YieldFromConnection, which
 * runs the ordered query and converts each row. The connection is disposed when enumeration
 * finishes or the enumerator is disposed. AllHistoryEntriesCount uses its own short-lived
 * connection, so a count and an enumeration never share one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.QcProjects;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.Migration
{
    public class PasswordStorageManager51
    {
        /// <summary>
        /// Supplies the table name for both the count and the select.
        /// </summary>
        private readonly PasswordOperationHistoryTable51 operationHistoryTable = new PasswordOperationHistoryTable51();

        private IQcDbConnectionProvider executionConnectionProvider;

        public PasswordStorageManager51(IQcDbConnectionProvider executionConnectionProvider)
        {
            this.executionConnectionProvider = executionConnectionProvider;
        }

        /// <summary>
        /// Counts every row in the history table on a connection opened and disposed within the
        /// call.
        /// </summary>
        public int AllHistoryEntriesCount()
        {
            using (var conn = executionConnectionProvider.CreateDbConnection())
            {
                return conn.SelectCount(operationHistoryTable.TableName);
            }
        }

        /// <summary>
        /// All password history entries, oldest first, read while the caller enumerates.
        /// </summary>
        public IEnumerable<IOperationResult> FindAllHistoryEntries()
        {
            // The method group this.YieldFromConnection binds to the instance overload that takes
            // a connection, because only that overload matches the Func parameter. Each
            // enumeration of the result opens a fresh connection.
            return YieldFromConnection<IOperationResult>(() => executionConnectionProvider.CreateDbConnection(), this.YieldFromConnection);
        }

        private static IEnumerable<T> YieldFromConnection<T>(Func<IQcDbConnection> connFunc, Func<IQcDbConnection, IEnumerable<T>> enumerateFunc)
        {
            // Because this is an iterator, nothing runs until the first MoveNext, and the using
            // block keeps the connection open across every yield. Stopping early with break still
            // disposes the connection through the enumerator's Dispose.
            using (var conn = connFunc())
            {
                foreach (var item in enumerateFunc(conn))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// The direct casts require each of those columns to be non-null and of the matching type,
        /// or the cast throws. Only the run-results and service-name columns may be null, and they
        /// become empty strings. Object columns hold XML that is parsed into SystemEntry, and the
        /// apply-time column supplies OperationTime.
        /// </summary>
        private static Converter<IDataRecord, IOperationResult> GetTableRecordToPasswordOperationHistoryConverter()
        {
            return delegate(IDataRecord record)
            {
                return new PasswordOperationHistoryEntry
                {
                    InputId = (long)record[PasswordOperationHistoryTable51.InputIdColumn.Name],
                    OriginalUtcTime = (DateTime)record[PasswordOperationHistoryTable51.OriginalUtcTimeColumn.Name],
                    OperationTime = (DateTime)record[PasswordOperationHistoryTable51.ApplyTimeColumn.Name],
                    SourceConnectionId = (Guid)record[PasswordOperationHistoryTable51.SourceConnectionIdColumn.Name],
                    TargetConnectionId = (Guid)record[PasswordOperationHistoryTable51.TargetConnectionIdColumn.Name],
                    SourceObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record[PasswordOperationHistoryTable51.SourceObjectColumn.Name]),
                    TargetObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record[PasswordOperationHistoryTable51.TargetObjectColumn.Name]),
                    SourceObjectId = (Guid)record[PasswordOperationHistoryTable51.SourceObjectIdColumn.Name],
                    TargetObjectId = (Guid)record[PasswordOperationHistoryTable51.TargetObjectIdColumn.Name],
                    IsFailed = (bool)record[PasswordOperationHistoryTable51.IsFailedColumn.Name],
                    ErrorMessage = ReadObjectColumnValue<string>(record, PasswordOperationHistoryTable51.RunResultsColumn.Name) ?? string.Empty,
                    ServiceId = (Guid)record[PasswordOperationHistoryTable51.ServiceIdColumn.Name],
                    ServiceName = ReadObjectColumnValue<string>(record, PasswordOperationHistoryTable51.ServiceNameColumn.Name) ?? string.Empty,
                };
            };
        }

        private static T ReadObjectColumnValue<T>(IDataRecord reader, string columnName)
            where T: class
        {
            var ordinal = reader.GetOrdinal(columnName);
            // DBNull is checked by ordinal, so a null column yields null instead of a failed cast.
            // A column name absent from the record makes GetOrdinal throw.
            if (!reader.IsDBNull(ordinal))
            {
                return (T)reader[ordinal];
            }
            return null;
        }
        

        private IEnumerable<IOperationResult> YieldFromConnection(IQcDbConnection conn)
        {
            // Lists exactly the thirteen columns the converter reads. A field added to the
            // converter needs its column here too.
            var columns = new TableColumn[]
            {
                                    PasswordOperationHistoryTable51.InputIdColumn,
                                    PasswordOperationHistoryTable51.OriginalUtcTimeColumn,
                                    PasswordOperationHistoryTable51.ApplyTimeColumn,
                                    PasswordOperationHistoryTable51.SourceConnectionIdColumn,
                                    PasswordOperationHistoryTable51.TargetConnectionIdColumn,
                                    PasswordOperationHistoryTable51.SourceObjectColumn,
                                    PasswordOperationHistoryTable51.TargetObjectColumn,
                                    PasswordOperationHistoryTable51.SourceObjectIdColumn,
                                    PasswordOperationHistoryTable51.TargetObjectIdColumn,
                                    PasswordOperationHistoryTable51.IsFailedColumn,
                                    PasswordOperationHistoryTable51.RunResultsColumn,
                                    PasswordOperationHistoryTable51.ServiceIdColumn,
                                    PasswordOperationHistoryTable51.ServiceNameColumn,
                };

            var converter = GetTableRecordToPasswordOperationHistoryConverter();

            {
                // Rows come back sorted by apply time, oldest first. The LINQ projection converts
                // each record only as it is pulled, so a conversion failure surfaces during
                // enumeration rather than in this call.
                return conn.Select(operationHistoryTable.TableName, columns, PasswordOperationHistoryTable51.ApplyTimeColumn, OrderBy.Asc)
                    .Select(record => converter(record));
            }
        }
    }
}
