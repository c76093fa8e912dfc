/*
 * Maps password-service entries to and from rows of the ps_Input, ps_Operation,
 * ps_OperationHistory and ps_Configuration tables. Each public method returns a Converter
 * delegate. Writers build a TableRecord over the given table's Columns and fill it column by
 * column, and readers pull values by column name from an IDataRecord. System entries, requests and
 * rules travel as XML strings: GetXmlRepresentation produces them on write and CreateFromXmlString
 * rebuilds them on read. The private helpers at the end handle NULL in both directions. The Read
 * helpers turn DBNull into null, and SetColumnValueIfNotNull leaves a column unset when the value
 * counts as absent.
 */
namespace JalneBex.QcProjects.QcPasswordService
{
    using System;

    using System.Data;
    using JalneBex.Common;
    using JalneBex.Common.Configuration;
    using JalneBex.Common.Operations;
    using JalneBex.ConnectorModel;
    using JalneBex.PasswordService.Entries;
    using JalneBex.QcProjects.QcPasswordService.Tables;
    using JalneBex.QcProjects.Tables;

    internal static class TableConverters
    {
        /// <summary>
        /// The returned writer uses table only for its Columns. Id is never set because the input
        /// table declares it as a bigint identity column whose values the database assigns.
        /// lockingGuid is not set either.
        /// </summary>
        public static Converter<InputRecord, TableRecord> GetInputRecordToTableRecordConverter(InputTable table)
        {
            return entry =>
            {
                var record = new TableRecord(table.Columns);

                record.SetColumnValue(InputTable.UtcTimeColumn, entry.UtcTime);
                record.SetColumnValue(InputTable.ConnectionIdColumn, entry.ConnectionId);
                record.SetColumnValue(InputTable.ObjectIdColumn, entry.ObjectId);
                record.SetColumnValue(InputTable.ObjectTypeColumn, entry.ObjectType);
                record.SetColumnValue(InputTable.PasswordColumn, entry.Password);
                record.SetColumnValue(InputTable.ServiceIdColumn, entry.ServiceId);

                return record;
            };
        }

        /// <summary>
        /// The reader needs no table instance because it looks columns up through their static
        /// names. Each cast unboxes, so the stored value must be exactly the cast type; for
        /// example, the bigint id must arrive as a long, and a boxed int would throw
        /// InvalidCastException.
        /// </summary>
        public static Converter<IDataRecord, InputRecord> GetTableRecordToInputRecordConverter()
        {
            return record => new InputRecord
                                 {
                                     Id = (long)record[InputTable.IdColumn.Name],
                                     UtcTime = (DateTime)record[InputTable.UtcTimeColumn.Name],
                                     ConnectionId = (Guid)record[InputTable.ConnectionIdColumn.Name],
                                     ObjectId = (string)record[InputTable.ObjectIdColumn.Name],
                                     ObjectType = (string)record[InputTable.ObjectTypeColumn.Name],
                                     Password = (string)record[InputTable.PasswordColumn.Name],
                                     ServiceId = (Guid)record[InputTable.ServiceIdColumn.Name],
                                 };
        }

        /// <summary>
        /// Builds a ps_Operation row without Id, which the database assigns. Each system entry is
        /// stored three ways: its object type, its ObjectId converted with AsAnchor, and its full
        /// XML. The request is stored only as XML.
        /// </summary>
        public static Converter<PasswordOperationEntry, TableRecord> GetPasswordOperationToTableRecordConverter(PasswordOperationTable table)
        {
            return entry =>
                    {
                        var record = new TableRecord(table.Columns);

                        record.SetColumnValue(PasswordOperationTable.InputIdColumn, entry.InputId);
                        record.SetColumnValue(PasswordOperationTable.OriginalUtcTimeColumn, entry.OriginalUtcTime);
                        // ApplyTime goes through the null-skipping helper, so a null value leaves
                        // the nullable applyTime column unset instead of writing it.
                        SetColumnValueIfNotNull(record, PasswordOperationTable.ApplyTimeColumn, entry.ApplyTime);
                        record.SetColumnValue(PasswordOperationTable.RuleIdColumn, entry.RuleId);
                        record.SetColumnValue(PasswordOperationTable.SourceConnectionIdColumn, entry.SourceConnectionId);
                        record.SetColumnValue(PasswordOperationTable.TargetConnectionIdColumn, entry.TargetConnectionId);
                        record.SetColumnValue(PasswordOperationTable.SourceObjectTypeColumn, entry.SourceObject.ObjectType);
                        record.SetColumnValue(PasswordOperationTable.TargetObjectTypeColumn, entry.TargetObject.ObjectType);
                        record.SetColumnValue(PasswordOperationTable.SourceObjectIdColumn, entry.SourceObject.ObjectId.AsAnchor());
                        record.SetColumnValue(PasswordOperationTable.TargetObjectIdColumn, entry.TargetObject.ObjectId.AsAnchor());
                        record.SetColumnValue(PasswordOperationTable.SourceObjectColumn, entry.SourceObject.GetXmlRepresentation());
                        record.SetColumnValue(PasswordOperationTable.TargetObjectColumn, entry.TargetObject.GetXmlRepresentation());
                        record.SetColumnValue(PasswordOperationTable.IsFailedColumn, entry.IsFailed);
                        record.SetColumnValue(PasswordOperationTable.RetryCountColumn, entry.RetryCount);
                        record.SetColumnValue(PasswordOperationTable.ServiceIdColumn, entry.ServiceId);
                        record.SetColumnValue(PasswordOperationTable.RequestColumn, entry.OperationRequest.GetXmlRepresentation());

                        return record;
                    };
        }

        /// <summary>
        /// Source and target objects are rebuilt only from their XML columns, so this reader does
        /// not use the separate type and id columns that the writer fills.
        /// </summary>
        public static Converter<IDataRecord, PasswordOperationEntry> GetTableRecordToPasswordOperationConverter()
        {
            // A NULL applyTime reads back as DateTime.MinValue. ReadStructColumnValue returns null
            // for DBNull, and the ?? operator substitutes the minimum. So a row written with a
            // null ApplyTime returns with ApplyTime equal to DateTime.MinValue.
            return record =>
                new PasswordOperationEntry
                  {
                      Id = (long)record[PasswordOperationTable.IdColumn.Name],
                      InputId = (long)record[PasswordOperationTable.InputIdColumn.Name],
                      OriginalUtcTime = (DateTime)record[PasswordOperationTable.OriginalUtcTimeColumn.Name],
                      ApplyTime = ReadStructColumnValue<DateTime>(record, PasswordOperationTable.ApplyTimeColumn.Name) ?? DateTime.MinValue,
                      RuleId = (Guid)record[PasswordOperationTable.RuleIdColumn.Name],
                      SourceConnectionId = (Guid)record[PasswordOperationTable.SourceConnectionIdColumn.Name],
                      TargetConnectionId = (Guid)record[PasswordOperationTable.TargetConnectionIdColumn.Name],
                      SourceObject = ((string)record[PasswordOperationTable.SourceObjectColumn.Name]).CreateFromXmlString<JalneBex.ConnectorModel.SystemEntry>(),
                      TargetObject = ((string)record[PasswordOperationTable.TargetObjectColumn.Name]).CreateFromXmlString<JalneBex.ConnectorModel.SystemEntry>(),
                      OperationRequest = ((string)record[PasswordOperationTable.RequestColumn.Name]).CreateFromXmlString<JalneBex.Common.Requests.Request>(),
                      IsFailed = (bool)record[PasswordOperationTable.IsFailedColumn.Name],
                      RetryCount = (int)record[PasswordOperationTable.RetryCountColumn.Name],
                      ServiceId = (Guid)record[PasswordOperationTable.ServiceIdColumn.Name],
                  };
        }

        /// <summary>
        /// The connection ids and system entries come from the nested Operation. InputId, the
        /// times, IsFailed and the service fields come from the entry itself, and OperationTime
        /// fills the applyTime column.
        /// </summary>
        public static Converter<PasswordOperationHistoryEntry, TableRecord> GetPasswordOperationHistoryToTableRecordConverter(PasswordOperationHistoryTable table)
        {
            return entry =>
                    {
                        var record = new TableRecord(table.Columns);

                        record.SetColumnValue(PasswordOperationHistoryTable.InputIdColumn, entry.InputId);
                        record.SetColumnValue(PasswordOperationHistoryTable.ApplyTimeColumn, entry.OperationTime);
                        record.SetColumnValue(PasswordOperationHistoryTable.OriginalUtcTimeColumn, entry.OriginalUtcTime);
                        record.SetColumnValue(PasswordOperationHistoryTable.SourceConnectionIdColumn, entry.Operation.SourceConnectionId);
                        record.SetColumnValue(PasswordOperationHistoryTable.TargetConnectionIdColumn, entry.Operation.TargetConnectionId);
                        record.SetColumnValue(PasswordOperationHistoryTable.SourceObjectTypeColumn, entry.Operation.SourceObject.ObjectType);
                        record.SetColumnValue(PasswordOperationHistoryTable.TargetObjectTypeColumn, entry.Operation.TargetObject.ObjectType);
                        record.SetColumnValue(PasswordOperationHistoryTable.SourceObjectIdColumn, entry.Operation.SourceObject.ObjectId.AsAnchor());
                        record.SetColumnValue(PasswordOperationHistoryTable.TargetObjectIdColumn, entry.Operation.TargetObject.ObjectId.AsAnchor());
                        record.SetColumnValue(PasswordOperationHistoryTable.SourceObjectColumn, entry.Operation.SourceObject.GetXmlRepresentation());
                        record.SetColumnValue(PasswordOperationHistoryTable.TargetObjectColumn, entry.Operation.TargetObject.GetXmlRepresentation());
                        record.SetColumnValue(PasswordOperationHistoryTable.IsFailedColumn, entry.IsFailed);
                        // ErrorMessage is written through the identity conversion, but only when
                        // it is neither null nor empty. For example, "" leaves runResults NULL,
                        // which the reader turns back into string.Empty, while "Timeout" is stored
                        // unchanged.
                        SetColumnValueIfNotNull(record, PasswordOperationHistoryTable.RunResultsColumn, entry.ErrorMessage, e => e, string.IsNullOrEmpty);
                        record.SetColumnValue(PasswordOperationHistoryTable.ServiceIdColumn, entry.ServiceId);
                        record.SetColumnValue(PasswordOperationHistoryTable.ServiceNameColumn, entry.ServiceName);

                        return record;
                    };
        }

        /// <summary>
        /// The entry built here is returned through the IOperationResult&lt;IOperation&gt;
        /// interface. The history table has no id or ruleId column, so neither is read.
        /// </summary>
        public static Converter<IDataRecord, IOperationResult<IOperation>> GetTableRecordToPasswordOperationHistoryConverter()
        {
            // runResults and serviceName are read through ReadObjectColumnValue and fall back to
            // string.Empty. Every other field uses a direct cast.
            return record => new PasswordOperationHistoryEntry
                                        {
                                            InputId = (long)record[PasswordOperationHistoryTable.InputIdColumn.Name],
                                            OriginalUtcTime = (DateTime)record[PasswordOperationHistoryTable.OriginalUtcTimeColumn.Name],
                                            OperationTime = (DateTime)record[PasswordOperationHistoryTable.ApplyTimeColumn.Name],
                                            SourceConnectionId = (Guid)record[PasswordOperationHistoryTable.SourceConnectionIdColumn.Name],
                                            TargetConnectionId = (Guid)record[PasswordOperationHistoryTable.TargetConnectionIdColumn.Name],
                                            SourceObject = ((string)record[PasswordOperationHistoryTable.SourceObjectColumn.Name]).CreateFromXmlString<JalneBex.ConnectorModel.SystemEntry>(),
                                            TargetObject = ((string)record[PasswordOperationHistoryTable.TargetObjectColumn.Name]).CreateFromXmlString<JalneBex.ConnectorModel.SystemEntry>(),
                                            IsFailed = (bool)record[PasswordOperationHistoryTable.IsFailedColumn.Name],
                                            ErrorMessage = ReadObjectColumnValue<string>(record, PasswordOperationHistoryTable.RunResultsColumn.Name)
                                                           ?? string.Empty,
                                            ServiceId = (Guid)record[PasswordOperationHistoryTable.ServiceIdColumn.Name],
                                            ServiceName = ReadObjectColumnValue<string>(record, PasswordOperationHistoryTable.ServiceNameColumn.Name) ?? string.Empty,
                                        };
        }

        /// <summary>
        /// Each rule becomes one record holding its Id and its whole XML form.
        /// </summary>
        public static Converter<PasswordSynchronizationRule, TableRecord> GetPasswordSyncRuleToTableRecordConverter(ConfigurationTable table)
        {
            return entry =>
            {
                var record = new TableRecord(table.Columns);

                record.SetColumnValue(ConfigurationTable.RuleIdColumn, entry.Id);
                record.SetColumnValue(ConfigurationTable.RuleColumn, entry.GetXmlRepresentation());

                return record;
            };
        }

        /// <summary>
        /// Only the rule column is read, and the rule is rebuilt entirely from its XML, so the
        /// ruleId column is not consulted.
        /// </summary>
        public static Converter<IDataRecord, PasswordSynchronizationRule> GetTableRecordToPasswordSyncRuleConverter()
        {
            return record => ((string)record[ConfigurationTable.RuleColumn.Name]).CreateFromXmlString<PasswordSynchronizationRule>();
        }

        /// <summary>
        /// Resolves the name to an ordinal once and uses it for both the DBNull test and the read.
        /// DBNull yields null; any other value is cast and throws InvalidCastException if it is not
        /// a T. GetOrdinal throws when the name is not in the record.
        /// </summary>
        private static T ReadObjectColumnValue<T>(IDataRecord reader, string columnName)
            where T : class
        {
            int ordinal = reader.GetOrdinal(columnName);

            return reader.IsDBNull(ordinal) ? default(T) : ((T)reader[ordinal]);
        }

        /// <summary>
        /// Struct counterpart that returns T?. DBNull yields null; otherwise the boxed value is
        /// unboxed to T?, which works only when the stored value is a boxed T, such as a DateTime
        /// from a datetime column.
        /// </summary>
        private static T? ReadStructColumnValue<T>(IDataRecord reader, string columnName)
            where T : struct
        {
            int ordinal = reader.GetOrdinal(columnName);

            return reader.IsDBNull(ordinal) ? null : ((T?)reader[ordinal]);
        }

        /// <summary>
        /// For a non-nullable value type T the null test always passes, so the value is always
        /// written. A null reference or an empty Nullable leaves the column unset.
        /// </summary>
        private static void SetColumnValueIfNotNull<T>(TableRecord record, TableColumn column, T value)
        {
            if (value != null)
            {
                record.SetColumnValue(column, value);
            }
        }

        /// <summary>
        /// Same null test, but it stores convertFunc(value), so the conversion never sees null.
        /// </summary>
        private static void SetColumnValueIfNotNull<T>(TableRecord record, TableColumn column, T value, Func<T, object> convertFunc)
        {
            if (value != null)
            {
                record.SetColumnValue(column, convertFunc(value));
            }
        }

        /// <summary>
        /// The caller decides what counts as absent. nullCheckFunc receives the raw value, null
        /// included, so it must handle null itself, as string.IsNullOrEmpty does. convertFunc runs
        /// only when the check returns false.
        /// </summary>
        private static void SetColumnValueIfNotNull<T>(TableRecord record, TableColumn column, T value, Func<T, object> convertFunc, Func<T, bool> nullCheckFunc)
        {
            if (!nullCheckFunc(value))
            {
                record.SetColumnValue(column, convertFunc(value));
            }
        }
    }
}
