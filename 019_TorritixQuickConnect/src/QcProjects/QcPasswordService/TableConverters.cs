using System;
using System.Data;

using Torritix.QuickConnect.QcProjects.QcPasswordService.Tables;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.QcProjects.QcPasswordService
{
    /// <summary>
    /// Converters for the service tables for password operation table, input table, and password sync rule table
    /// </summary>
    internal static class TableConverters
    {
        /// <summary>
        /// Converter to create table record instance from input record instance
        /// </summary>
        /// <param name="table">The table for the table record produced by the converter.</param>
        /// <returns>The converter instance.</returns>
        public static Converter<InputRecord, TableRecord> GetInputRecordToTableRecordConverter(InputTable table)
        {
            // Id is not set because the database assigns it as an identity. lockingGuid is not set
            // either, so neither can be supplied through this converter.
            Converter<InputRecord, TableRecord> inputEntryToTableRecord = entry =>
            {
                TableRecord record = new TableRecord(table.Columns);
                // The datetime column rounds to increments of .000, .003 or .007 seconds, so
                // UtcTime may read back slightly different from what was written.
                record.SetColumnValue(InputTable.UtcTimeColumn, entry.UtcTime);
                record.SetColumnValue(InputTable.ConnectionIdColumn, entry.ConnectionId);
                record.SetColumnValue(InputTable.ObjectIdColumn, entry.ObjectId);
                record.SetColumnValue(InputTable.ObjectTypeColumn, entry.ObjectType);
                record.SetColumnValue(InputTable.PasswordColumn, entry.Password);
                record.SetColumnValue(InputTable.ServiceIdColumn, entry.ServiceId);
                return record;
            };
            return inputEntryToTableRecord;
        }

        /// <summary>
        /// Converter to create record instance from table record instance
        /// </summary>
        /// <returns>The converter instance.</returns>
        public static Converter<IDataRecord, InputRecord> GetTableRecordToInputRecordConverter()
        {
            Converter<IDataRecord, InputRecord> tableRecordToInputRecord = record =>
            {
                // Each value is unboxed by a direct cast. The cast throws InvalidCastException if
                // the column holds DBNull or a different CLR type.
                return new InputRecord
                {
                    Id = (long)record[InputTable.IdColumn.Name],
                    UtcTime = (DateTime)record[InputTable.UtcTimeColumn.Name],
                    ConnectionId = (Guid)record[InputTable.ConnectionIdColumn.Name],
                    ObjectId = (string)record[InputTable.ObjectIdColumn.Name],
                    ObjectType = (string)record[InputTable.ObjectTypeColumn.Name],
                    Password = (string)record[InputTable.PasswordColumn.Name],
                    ServiceId = (Guid)record[InputTable.ServiceIdColumn.Name]
                };
            };
            return tableRecordToInputRecord;
        }

        /// <summary>
        /// Converter to create table record instance from DTO instance
        /// </summary>
        /// <param name="table">The table for the table record produced by the converter.</param>
        /// <returns>The converter instance.</returns>
        public static Converter<PasswordOperationEntry, TableRecord> GetPasswordOperationToTableRecordConverter(PasswordOperationTable table)
        {
            Converter<PasswordOperationEntry, TableRecord> notificationEntryToTableRecord = entry =>
            {
                // Id and lockingGuid are never set here, and applyTime is the only column that may
                // be skipped.
                TableRecord record = new TableRecord(table.Columns);
                record.SetColumnValue(PasswordOperationTable.InputIdColumn, entry.InputId);
                record.SetColumnValue(PasswordOperationTable.OriginalUtcTimeColumn, entry.OriginalUtcTime);
                // This skips only a null reference or an empty Nullable. A plain DateTime is
                // boxed, is never null, and so is always written.
                SetColumnValueIfNotNull(record, PasswordOperationTable.ApplyTimeColumn, entry.ApplyTime);
                record.SetColumnValue(PasswordOperationTable.RuleIdColumn, entry.RuleId);
                record.SetColumnValue(PasswordOperationTable.SourceConnectionIdColumn, entry.SourceConnectionId);
                record.SetColumnValue(PasswordOperationTable.TargetConnectionIdColumn, entry.TargetConnectionId);
                // SourceObject and TargetObject must not be null, because their ObjectType is read
                // here.
                record.SetColumnValue(PasswordOperationTable.SourceObjectTypeColumn, entry.SourceObject.ObjectType);
                record.SetColumnValue(PasswordOperationTable.TargetObjectTypeColumn, entry.TargetObject.ObjectType);
                record.SetColumnValue(PasswordOperationTable.SourceObjectIdColumn, entry.SourceObjectId);
                record.SetColumnValue(PasswordOperationTable.TargetObjectIdColumn, entry.TargetObjectId);
                // The whole objects are stored as XML. The type columns only copy the ObjectType
                // inside them, and the reverse converter never reads them.
                record.SetColumnValue(PasswordOperationTable.SourceObjectColumn, XmlTools.GetXmlRepresentation(entry.SourceObject));
                record.SetColumnValue(PasswordOperationTable.TargetObjectColumn, XmlTools.GetXmlRepresentation(entry.TargetObject));
                record.SetColumnValue(PasswordOperationTable.IsFailedColumn, entry.IsFailed);
                record.SetColumnValue(PasswordOperationTable.RetryCountColumn, entry.RetryCount);
                record.SetColumnValue(PasswordOperationTable.ServiceIdColumn, entry.ServiceId);
                record.SetColumnValue(PasswordOperationTable.PasswordColumn, entry.Password);
                return record;
            };
            return notificationEntryToTableRecord;
        }

        /// <summary>
        /// Converter to create DTO from table record instance
        /// </summary>
        /// <returns>The converter instance.</returns>
        public static Converter<IDataRecord, PasswordOperationEntry> GetTableRecordToPasswordOperationConverter()
        {
            Converter<IDataRecord, PasswordOperationEntry> tableRecordToNotificationEntry = record =>
            {
                // A NULL applyTime comes back as DateTime.MinValue. That value is below the
                // smallest SQL datetime, so it cannot collide with a stored time. Every other
                // column is cast directly and throws on NULL.
                var entry = new PasswordOperationEntry()
                {
                    Id = (long)record[PasswordOperationTable.IdColumn.Name],
                    InputId = (long)record[PasswordOperationTable.InputIdColumn.Name],
                    OriginalUtcTime = (DateTime)record[PasswordOperationTable.OriginalUtcTimeColumn.Name],
                    ApplyTime = ReadStructColumnValue<DateTime>(record, PasswordOperationTable.ApplyTimeColumn.Name) ?? DateTime.MinValue,
                    RuleId = (Guid)record[PasswordOperationTable.RuleIdColumn.Name],
                    SourceConnectionId = (Guid)record[PasswordOperationTable.SourceConnectionIdColumn.Name],
                    TargetConnectionId = (Guid)record[PasswordOperationTable.TargetConnectionIdColumn.Name],
                    SourceObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record[PasswordOperationTable.SourceObjectColumn.Name]),
                    TargetObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record[PasswordOperationTable.TargetObjectColumn.Name]),
                    SourceObjectId = (Guid)record[PasswordOperationTable.SourceObjectIdColumn.Name],
                    TargetObjectId = (Guid)record[PasswordOperationTable.TargetObjectIdColumn.Name],
                    Password = (string)record[PasswordOperationTable.PasswordColumn.Name],
                    IsFailed = (bool)record[PasswordOperationTable.IsFailedColumn.Name],
                    RetryCount = (int)record[PasswordOperationTable.RetryCountColumn.Name],
                    ServiceId = (Guid)record[PasswordOperationTable.ServiceIdColumn.Name]
                };
                return entry;
            };
            return tableRecordToNotificationEntry;
        }

        /// <summary>
        /// Converter to create table record instance from rule instance
        /// </summary>
        /// <param name="table">The table for the table record produced by the converter.</param>
        /// <returns>The converter instance.</returns>
        public static Converter<PasswordSynchronizationRule, TableRecord> GetPasswordSyncRuleToTableRecordConverter(ConfigurationTable table)
        {
            Converter<PasswordSynchronizationRule, TableRecord> ruleToTableRecord = entry =>
            {
                TableRecord record = new TableRecord(table.Columns);
                // The rule Id gets its own column next to the full rule XML, but the reverse
                // converter reads only the XML.
                record.SetColumnValue(ConfigurationTable.RuleIdColumn, entry.Id);
                record.SetColumnValue(ConfigurationTable.RuleColumn, XmlTools.GetXmlRepresentation(entry));
                return record;
            };
            return ruleToTableRecord;
        }

        /// <summary>
        /// Converter to create rule from table record instance
        /// </summary>
        /// <returns>The converter instance.</returns>
        public static Converter<IDataRecord, PasswordSynchronizationRule> GetTableRecordToPasswordSyncRuleConverter()
        {
            Converter<IDataRecord, PasswordSynchronizationRule> tableRecordToRule = record =>
            {
                // Only the rule column is read. The id and ruleId columns are ignored, so the
                // result is whatever the XML deserializes to.
                return XmlTools.CreateFromXmlString<PasswordSynchronizationRule>((string)record[ConfigurationTable.RuleColumn.Name]);
            };
            return tableRecordToRule;
        }

        /// <summary>
        /// Helper method to set value of a nullable column to a variable
        /// </summary>
        /// <typeparam name="T">Variable type.</typeparam>
        /// <param name="record">Tables record instance to fill.</param>
        /// <param name="column">Column definition.</param>
        /// <param name="value">Variable to be copied.</param>
        private static void SetColumnValueIfNotNull<T>(TableRecord record, TableColumn column, T value)
        {
            // For a non-nullable value type T the boxed value is never null. This check therefore
            // filters only null references and empty Nullable values.
            if (value != null)
            {
                record.SetColumnValue(column, value);
            }
        }

        /// <summary>
        /// Helper method to set value of a nullable column to a variable
        /// </summary>
        /// <typeparam name="T">Variable type.</typeparam>
        /// <param name="record">Tables record instance to fill.</param>
        /// <param name="column">Column definition.</param>
        /// <param name="value">Variable to be copied.</param>
        /// <param name="convertFunc">Conversion function.</param>
        private static void SetColumnValueIfNotNull<T>(TableRecord record, TableColumn column, T value, Func<T, object> convertFunc)
        {
            // convertFunc runs only for non-null values, so it need not handle null itself.
            if (value != null)
            {
                record.SetColumnValue(column, convertFunc(value));
            }
        }

        /// <summary>
        /// Helper method to set value of a nullable column to a variable
        /// </summary>
        /// <typeparam name="T">Variable type.</typeparam>
        /// <param name="record">Tables record instance to fill.</param>
        /// <param name="column">Column definition.</param>
        /// <param name="value">Variable to be copied.</param>
        /// <param name="convertFunc">Conversion function.</param>
        /// <param name="nullCheckFunc">NULL evaluation function. A variable will be copied only if call of this function evaluates to false.</param>
        private static void SetColumnValueIfNotNull<T>(TableRecord record, TableColumn column, T value, Func<T, object> convertFunc, Func<T, bool> nullCheckFunc)
        {
            // Here the caller's nullCheckFunc alone decides what counts as absent, and it also
            // receives null values. convertFunc runs only when nullCheckFunc returns false.
            if (!nullCheckFunc(value))
            {
                record.SetColumnValue(column, convertFunc(value));
            }
        }

        /// <summary>
        /// Reads a nullable value from the record column with the specified name.
        /// </summary>
        /// <typeparam name="T">Variable type.</typeparam>
        /// <param name="reader">Table record to read from.</param>
        /// <param name="columnName">Column name.</param>
        /// <returns>Read nullable value.</returns>
        private static T ReadObjectColumnValue<T>(IDataRecord reader, string columnName) where T : class
        {
            // GetOrdinal throws IndexOutOfRangeException for an unknown column name, so a missing
            // column is an error, not a null result.
            int columnIndex = reader.GetOrdinal(columnName);

            // DBNull maps to null. Any other value must already be a T, or the cast throws.
            if (!reader.IsDBNull(columnIndex))
            {
                return (T)reader[columnIndex];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Reads a nullable value from the record column with the specified name.
        /// </summary>
        /// <typeparam name="T">Variable type.</typeparam>
        /// <param name="reader">Table record to read from.</param>
        /// <param name="columnName">Column name.</param>
        /// <returns>Read nullable value.</returns>
        private static T? ReadStructColumnValue<T>(IDataRecord reader, string columnName) where T : struct
        {
            int columnIndex = reader.GetOrdinal(columnName);

            if (!reader.IsDBNull(columnIndex))
            {
                // Unboxing to T? accepts only a boxed T. For example, a boxed int with T = long
                // throws InvalidCastException.
                return (T?)reader[columnIndex];
            }
            else
            {
                return null;
            }
        }
    }
}
