using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using NLog;

namespace Torritix.QuickConnect.Migration.DBManagers
{
    /// <summary>
    /// API for accessing the Synchronization History database.
    /// </summary>
    /// <see cref="SyncHistoryDbManager50"/>
    internal class SyncHistoryDbManager52
    {
        private const int clearRunHistoryCommandTimeoutSec = 0;
        private const int maxErrorMessageStringLength = 1024;

        private static readonly Logger log;

        private static readonly WorkflowRunsTable50 workflowRunsTable;
        private static readonly WorkflowStepRunsTable50 workflowStepRunsTable;
        private static readonly MappingRunsTable50 mappingRunsTable;
        private static readonly OperationsTable52 operationsTable;
        private static readonly ReferenceOperationsTable50 referenceOperationsTable;
        private static readonly MappingOperationsTable50 mappingOperationsTable;

        private static readonly TableColumn[] selectWorkflowStepRunColumns;
        private static readonly TableColumn[] selectMappingRunColumns;
        private static readonly TableColumn[] selectOperationsColumns;
        private static readonly TableColumn[] selectWorkflowStepRunColumnsForOperations;
        private static readonly TableColumn[] selectMappingRunColumnsForOperations;

        private readonly IQcDbConnectionProvider connectionProvider;
        private readonly IExecutionStorageManager executionStorageManager;

        /// <summary>
        /// The tables are built in dependency order: step runs take the workflow runs table, and
        /// operations and mapping operations take the step runs table (plus mapping runs), so those
        /// must exist first.
        /// </summary>
        static SyncHistoryDbManager52()
        {
            log = LogManager.GetCurrentClassLogger();

            workflowRunsTable = new WorkflowRunsTable50();
            workflowStepRunsTable = new WorkflowStepRunsTable50(workflowRunsTable);
            mappingRunsTable = new MappingRunsTable50();
            operationsTable = new OperationsTable52(workflowStepRunsTable);
            referenceOperationsTable = new ReferenceOperationsTable50();
            mappingOperationsTable = new MappingOperationsTable50(workflowStepRunsTable, mappingRunsTable);

            // Columns read by CreateWorkflowStepRun. Any column added to that method has to be
            // added here too, or the reader lookup by name fails.
            selectWorkflowStepRunColumns = new TableColumn[]
            {
                WorkflowStepRunsTable50.WorkflowRunIdColumn,
                WorkflowStepRunsTable50.RunIdColumn,
                WorkflowStepRunsTable50.ServiceIdColumn,
                WorkflowStepRunsTable50.ServiceNameColumn,
                WorkflowStepRunsTable50.WorkflowStepIdColumn,
                WorkflowStepRunsTable50.SourceConnectionNameColumn,
                WorkflowStepRunsTable50.TargetConnectionNameColumn,
                WorkflowStepRunsTable50.StartTimeColumn,
                WorkflowStepRunsTable50.EndTimeColumn,
                WorkflowStepRunsTable50.ErrorMessageColumn,
                WorkflowStepRunsTable50.CountersColumn,
                WorkflowStepRunsTable50.RunConfigurationColumn,
            };

            // Columns read by CreateMappingRun. Keep the two in step for the same reason.
            selectMappingRunColumns = new TableColumn[]
            {
                MappingRunsTable50.RunIdColumn,
                MappingRunsTable50.ServiceIdColumn,
                MappingRunsTable50.ServiceNameColumn,
                MappingRunsTable50.IsUnmappingRunColumn,
                MappingRunsTable50.LinkedConnectionsPairIdColumn,
                MappingRunsTable50.LinkedObjectTypesPairIdColumn,
                MappingRunsTable50.Connection1IdColumn,
                MappingRunsTable50.Connection2IdColumn,
                MappingRunsTable50.Connection1NameColumn,
                MappingRunsTable50.Connection2NameColumn,
                MappingRunsTable50.ObjectType1Column,
                MappingRunsTable50.ObjectType2Column,
                MappingRunsTable50.StartTimeColumn,
                MappingRunsTable50.EndTimeColumn,
                MappingRunsTable50.IsScheduledColumn,
                MappingRunsTable50.ErrorMessageColumn,
                MappingRunsTable50.RunConfigurationColumn,
                MappingRunsTable50.CountersColumn,
            };

            // Columns read by CreateOperationResult. CookieColumn and ParentIdColumn are only
            // filtered on, never read, so they are not listed.
            selectOperationsColumns = new TableColumn[]
            {
                OperationsTable52.IdColumn,
                OperationsTable52.WorkflowRunIdColumn,
                OperationsTable52.WorkflowStepRunIdColumn,
                OperationsTable52.SourceConnectionIdColumn,
                OperationsTable52.SourceObjectColumn,
                OperationsTable52.TargetConnectionIdColumn,
                OperationsTable52.TargetObjectColumn,
                OperationsTable52.RequestColumn,
                OperationsTable52.OperationTypeColumn,
                OperationsTable52.TimeColumn,
                OperationsTable52.ErrorMessageColumn,
                OperationsTable52.ServiceIdColumn,
                OperationsTable52.ServiceNameColumn,
            };

            // Columns for the step-runs subquery that is joined to mapping operations.
            // CreateMappingOperationResult reads these names from the joined row when
            // workflowStepMappingOperation is true.
            selectWorkflowStepRunColumnsForOperations = new TableColumn[]
            {
                WorkflowStepRunsTable50.WorkflowRunIdColumn,
                WorkflowStepRunsTable50.RunIdColumn,
                WorkflowStepRunsTable50.ServiceIdColumn,
                WorkflowStepRunsTable50.ServiceNameColumn,
                WorkflowStepRunsTable50.SourceConnectionIdColumn,
                WorkflowStepRunsTable50.TargetConnectionIdColumn
            };

            // Columns for the mapping-runs subquery. Connection1Id and Connection2Id later become
            // the source and target connection of each mapping operation.
            selectMappingRunColumnsForOperations = new TableColumn[]
            {
                MappingRunsTable50.RunIdColumn,
                MappingRunsTable50.ServiceIdColumn,
                MappingRunsTable50.ServiceNameColumn,
                MappingRunsTable50.Connection1IdColumn,
                MappingRunsTable50.Connection2IdColumn
            };
        }

        /// <summary>
        /// Initializes a new instance of the SyncHistoryDbManager class.
        /// </summary>
        /// <param name="connectionProvider">An instance of the connection provider that will be used to create connections to sync history DB.</param>
        /// <param name="executionStorageManager">The execution storage manager that can get test mode counters from execution storage if needed.</param>
        /// <see cref="SyncHistoryDbManager50.SyncHistoryDbManager50"/>
        public SyncHistoryDbManager52(IQcDbConnectionProvider connectionProvider, IExecutionStorageManager executionStorageManager)
        {
            this.connectionProvider = connectionProvider;
            this.executionStorageManager = executionStorageManager;
        }

        /// <summary>
        /// Gets workflow runs that have Finished property not null, i.e. they have done.
        /// </summary>
        /// <returns>An IEnumerable[WorkflowSyncHistoryRun51] that represents an enumeration of received workflow runs.</returns>
        /// <exception cref="FormatException">Thrown if unexpected exception occurs during workflow configuration deserialization.</exception>
        /// <see cref="SyncHistoryDbManager50.GetFinishedWorkflowRuns"/>
        public IEnumerable<WorkflowSyncHistoryRun51> GetFinishedWorkflowRuns()
        {
            var filter = new IsNotNullColumnFilter[]
            {
                new IsNotNullColumnFilter(WorkflowRunsTable50.EndTimeColumn),
            };

            return GetWorkflowRuns(filter);
        }

        /// <summary>
        /// Gets the number of workflow runs that have Finished property not null, i.e. they have done.
        /// </summary>
        /// <returns>An integer value that represents a count of finished workflow runs.</returns>
        /// <exception cref="QcDbException">Thrown if database operation failed due to this exception.</exception>
        /// <see cref="SyncHistoryDbManager50.GetFinishedWorkflowRunsCount"/>
        public int GetFinishedWorkflowRunsCount()
        {
            var filter = new IsNotNullColumnFilter[]
            {
                new IsNotNullColumnFilter(WorkflowRunsTable50.EndTimeColumn),
            };

            return GetWorkflowRunsCount(filter);
        }

        /// <summary>
        /// Gets all steps of given workflow run.
        /// </summary>
        /// <param name="workflowRunId">The workflow identifier.</param>
        /// <returns>An IEnumerable[WorkflowStepSyncHistoryRun51] that represents an enumeration of received workflow step runs.</returns>
        /// <exception cref="KeyNotFoundException">Thrown if <c>workflow</c> does not contain step with the current identifier in the values stored in the database.</exception>
        /// <see cref="SyncHistoryDbManager50.GetWorkflowStepRuns"/>
        public IEnumerable<WorkflowStepSyncHistoryRun51> GetWorkflowStepRuns(long workflowRunId)
        {
            // This is an iterator. The connection is opened only on the first MoveNext and stays
            // open until enumeration ends or the enumerator is disposed, so callers should finish
            // or dispose the sequence.
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                // The workflow XML is read once per call and shared by every step row, because
                // each step's configuration is looked up by step id inside it.
                Workflow workflow = GetWorkflowRunConfiguration(workflowRunId, dbConnection);
                // A run with no stored configuration (null or empty XML) yields an empty sequence
                // rather than failing.
                if (workflow != null)
                {
                    // Steps are returned in RunId order, so they come out in the order they were
                    // recorded.
                    var filter = new EqualColumnFilter(WorkflowStepRunsTable50.WorkflowRunIdColumn, workflowRunId);
                    TableColumn orderByColumn = WorkflowStepRunsTable50.RunIdColumn;
                    foreach (IDataRecord reader in dbConnection.Select(workflowStepRunsTable.TableName, selectWorkflowStepRunColumns, filter, orderByColumn, OrderBy.Asc))
                    {
                        yield return CreateWorkflowStepRun(reader, workflow);
                    }
                }
            }
        }

        /// <summary>
        /// Gets mapping runs that have Finished property not null, i.e. they have done.
        /// </summary>
        /// <returns>An IEnumerable[MappingSyncHistoryRun51] that represents an enumeration of received mapping runs.</returns>
        /// <see cref="SyncHistoryDbManager50.GetFinishedMappingRuns"/>
        public IEnumerable<MappingSyncHistoryRun51> GetFinishedMappingRuns()
        {
            var filter = new IsNotNullColumnFilter[]
            {
                new IsNotNullColumnFilter(MappingRunsTable50.EndTimeColumn)
            };

            return GetMappingRuns(filter);
        }

        /// <summary>
        /// Gets the number of mapping runs that have Finished property not null, i.e. they have done.
        /// </summary>
        /// <returns>An integer value that represents a count of finished mapping runs.</returns>
        /// <exception cref="QcDbException">Thrown if database operation failed due to this exception.</exception>
        /// <see cref="SyncHistoryDbManager50.GetFinishedMappingRunsCount"/>
        public int GetFinishedMappingRunsCount()
        {
            var filter = new IsNotNullColumnFilter[]
            {
                new IsNotNullColumnFilter(MappingRunsTable50.EndTimeColumn)
            };

            return GetMappingRunsCount(filter);
        }

        /// <summary>
        /// Gets the configuration of the workflow for the specified run.
        /// </summary>
        /// <param name="runId">The identifier of the run for which the configuration is gotten.</param>
        /// <returns>The configuration of the workflow for the specified mapping run.</returns>
        /// <exception cref="FormatException">Thrown if unexpected exception occurs during workflow configuration deserialization.</exception>
        /// <see cref="SyncHistoryDbManager50.GetWorkflowRunConfiguration"/>
        public Workflow GetWorkflowRunConfiguration(long runId)
        {
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                return GetWorkflowRunConfiguration(runId, dbConnection);
            }
        }
        
        /// <summary>
        /// Gets the mapping operation results for a specific step run.
        /// </summary>
        /// <param name="workflowRunId">The identifier of the workflow run to look for the step run results.</param>
        /// <param name="stepRunId">The identifier of the step run to get the mapping operations results from.</param>
        /// <returns>The collection of the mapping operation results from the specified step run.</returns>
        /// <exception cref="OverflowException">Thrown if overflow occurs during deserialization of the result.</exception>
        /// <exception cref="FormatException">Thrown if unexpected exception occurs during deserialization of the result.</exception>
        /// <exception cref="ArgumentException">Thrown if a workflow step run with given parameters was not found in the database.</exception>
        /// <exception cref="KeyNotFoundException">Thrown if <c>workflow</c> does not contain step with the current ID.</exception>        
        /// <exception cref="SyncHistoryDbCorruptionException">Thrown if a database inconsistency is found.</exception>
        /// <see cref="SyncHistoryDbManager50.GetMappingOperationResults"/>
        public IEnumerable<IMappingOperationResult> GetMappingOperationResults(long workflowRunId, long stepRunId)
        {
            var stepsFilter = new EqualColumnFilter[]
            {
                new EqualColumnFilter(WorkflowStepRunsTable50.WorkflowRunIdColumn, workflowRunId),
                new EqualColumnFilter(WorkflowStepRunsTable50.RunIdColumn, stepRunId)
            };
            // No extra operation filter: every mapping operation joined to the matching step run
            // is returned.
            var operationsFilter = EmptyArray<ColumnFilter>.Instance;

            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                const bool isSourceObjectPropertyFilter = true;
                // An empty property filter array means the source/target flag has no effect here.
                foreach (var opResult in GetWorkflowStepMappingOperationResults(stepsFilter, operationsFilter, new PropertyFilter[] { }, isSourceObjectPropertyFilter, dbConnection))
                {
                    yield return opResult;
                }
            }
        }

        /// <summary>
        /// Gets the mapping operation results for a specific mapping run.
        /// </summary>
        /// <param name="mappingRunId">The identifier of the mapping run to get the mapping operations results from.</param>
        /// <returns>The collection of the mapping operation results from the specified mapping run.</returns>
        /// <exception cref="OverflowException">Thrown if overflow occurs during deserialization of the result.</exception>
        /// <exception cref="FormatException">Thrown if unexpected exception occurs during deserialization of the result.</exception>
        /// <exception cref="ArgumentException">Thrown if a mapping run with given parameters was not found in the database.</exception>      
        /// <exception cref="SyncHistoryDbCorruptionException">Thrown if a database inconsistency is found.</exception>
        /// <see cref="SyncHistoryDbManager50.GetMappingOperationResults"/>
        public IEnumerable<IMappingOperationResult> GetMappingOperationResults(long mappingRunId)
        {
            // An empty filter returns every mapping operation of the run.
            var operationsFilter = new ColumnFilter[] { };
            return GetOneMappingRunMappingOperationResults(mappingRunId, operationsFilter);
        }

        /// <summary>
        /// Gets a result of a reference operation by its identifier and name of the reference attribute.
        /// </summary>
        /// <param name="operationId">An identifier of a reference operation to get the operation value from.</param>
        /// <param name="refAttrName">A name of the reference attribute within the operation.</param>
        /// <returns>The reference operation value.</returns>
        /// <exception cref="OverflowException">Thrown if overflow occurs during deserialization of the result.</exception>
        /// <exception cref="FormatException">Thrown if unexpected exception occurs during deserialization of the result.</exception>
        /// <exception cref="ArgumentException">Thrown if there is no reference operation with given parameters in the database.</exception>      
        /// <exception cref="SyncHistoryDbCorruptionException">Thrown if a database inconsistency is found.</exception>
        /// <see cref="SyncHistoryDbManager50.GetReferenceOperationValues"/>
        public IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(long operationId, string refAttrName)
        {
            TableColumn[] selectColumns = new TableColumn[]
            {
                ReferenceOperationsTable50.SystemEntryColumn,
                ReferenceOperationsTable50.OperationColumn
            };
            List<ColumnFilter> filter = new List<ColumnFilter>();
            // Both filters must match, so only one reference attribute of one operation is
            // returned.
            filter.Add(new EqualColumnFilter(ReferenceOperationsTable50.OperationIdColumn, operationId));
            filter.Add(new EqualColumnFilter(ReferenceOperationsTable50.ReferenceAttributeNameColumn, refAttrName));

            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                foreach (IDataRecord record in dbConnection.Select(referenceOperationsTable.TableName, selectColumns, filter.ToArray()))
                {
                    yield return new RefAttributeOperationValue
                    {
                        ValueSystemEntry = XmlTools.CreateFromXmlString<SystemEntry>((string)record[ReferenceOperationsTable50.SystemEntryColumn.Name]),
                        AttributeOperation = (QcAttributeOperation)((byte)record[ReferenceOperationsTable50.OperationColumn.Name]),
                    };
                }
            }
        }

        /// <summary>
        /// Gets operations within the root operation with the given identifier.
        /// </summary>
        /// <param name="rootOperationId">An identifier of a root operation to get the operation value from.</param>
        /// <param name="cookie">A cookie of the nested operation which is used to get this operation within root operation. It is HEX string encoded value which can be transformed back by HexStringAsBytes extenssion method.</param>
        /// <returns>The operation values.</returns>
        /// <exception cref="OverflowException">Thrown if overflow occurs during deserialization of the result.</exception>
        /// <exception cref="FormatException">Thrown if unexpected exception occurs during deserialization of the result.</exception>
        /// <exception cref="ArgumentException">Thrown if there is no root operation with given parameters in the database.</exception>
        /// <exception cref="SyncHistoryDbCorruptionException">Thrown if a database inconsistency is found.</exception>
        /// <see cref="SyncHistoryDbManager50.GetNestedOperationValues"/>
        public IEnumerable<IOperationResult> GetNestedOperationValues(long rootOperationId, string cookie)
        {
            // A nested operation is found by the cookie string together with its root's id. The
            // cookie is compared as the stored string and is not converted back to bytes here.
            var filters = new ColumnFilter[]
            {
                new EqualColumnFilter(OperationsTable52.CookieColumn, cookie),
                new EqualColumnFilter(OperationsTable52.ParentIdColumn, rootOperationId),
            };

            return GetOperationResults(filters);
        }

        /// <summary>
        /// Shared reader for operation rows, in ascending time order. Like the other iterators, its
        /// connection lives for the whole enumeration.
        /// </summary>
        private IEnumerable<IOperationResult> GetOperationResults(ColumnFilter[] operationsFilter)
        {
            TableColumn orderByColumn = OperationsTable52.TimeColumn;
            OrderBy orderBy = OrderBy.Asc;
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                foreach (IDataRecord reader in dbConnection.Select(operationsTable.TableName, selectOperationsColumns, operationsFilter, orderByColumn, orderBy))
                {
                    yield return CreateOperationResult(reader);
                }
            }
        }

        /// <summary>
        /// Gets the number of operations for the operations filter.
        /// </summary>
        /// <param name="operationsFilter">Column filter to select necessary operations from the database.</param>
        /// <returns>An integer value that represents a count of operations corresponding to the filter.</returns>
        private int GetOperationResultsCount(ColumnFilter[] operationsFilter)
        {
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                return dbConnection.SelectCount(operationsTable.TableName, operationsFilter);
            }
        }

        /// <summary>
        /// Builds a workflow run from a row selected with all columns of the workflow runs table.
        /// The workflow configuration XML is required: a DBNull here fails the string cast.
        /// </summary>
        private WorkflowSyncHistoryRun51 CreateWorkflowRun(IDataRecord record)
        {
            var workflowRun = new WorkflowSyncHistoryRun51();
            workflowRun.RunId = (long)record[WorkflowRunsTable50.RunIdColumn.Name];
            workflowRun.ServiceId = (Guid)record[WorkflowRunsTable50.ServiceIdColumn.Name];
            if (record[WorkflowRunsTable50.ServiceNameColumn.Name] != DBNull.Value)
            {
                workflowRun.ServiceName = (string)record[WorkflowRunsTable50.ServiceNameColumn.Name];
            }
            var workflow = XmlTools.CreateFromXmlString<Workflow>((string)record[WorkflowRunsTable50.WorkflowConfigColumn.Name]);
            workflowRun.Workflow = workflow;
            // The workflow id and name come from the deserialized configuration, not from separate
            // columns.
            workflowRun.WorkflowId = workflow.Id;
            workflowRun.WorkflowName = workflow.Name;
            if (record[WorkflowRunsTable50.StartTimeColumn.Name] != DBNull.Value)
            {
                workflowRun.StartTime = (DateTime)record[WorkflowRunsTable50.StartTimeColumn.Name];
            }
            if (record[WorkflowRunsTable50.EndTimeColumn.Name] != DBNull.Value)
            {
                workflowRun.EndTime = (DateTime)record[WorkflowRunsTable50.EndTimeColumn.Name];
            }
            // Only whether the column is null is checked here. Its stored value is not read.
            if (record[WorkflowRunsTable50.IsScheduledColumn.Name] != DBNull.Value)
            {
                workflowRun.IsScheduled = true;
            }
            if (record[WorkflowRunsTable50.ErrorMessageColumn.Name] != DBNull.Value)
            {
                workflowRun.ErrorMessage = (string)record[WorkflowRunsTable50.ErrorMessageColumn.Name];
            }
            // The same presence check sets HasErrorCounters.
            if (record[WorkflowRunsTable50.HasErrorCountersColumn.Name] != DBNull.Value)
            {
                workflowRun.HasErrorCounters = true;
            }
            return workflowRun;
        }

        /// <summary>
        /// workflow must be the configuration of the run this row belongs to. Otherwise the step
        /// lookup below can throw KeyNotFoundException.
        /// </summary>
        private WorkflowStepSyncHistoryRun51 CreateWorkflowStepRun(IDataRecord record, Workflow workflow)
        {
            var workflowStepRun = new WorkflowStepSyncHistoryRun51();
            workflowStepRun.WorkflowName = workflow.Name;

            workflowStepRun.WorkflowRunId = (long)record[WorkflowStepRunsTable50.WorkflowRunIdColumn.Name];
            workflowStepRun.StepRunId = (long)record[WorkflowStepRunsTable50.RunIdColumn.Name];
            workflowStepRun.ServiceId = (Guid)record[WorkflowStepRunsTable50.ServiceIdColumn.Name];
            if (record[WorkflowStepRunsTable50.ServiceNameColumn.Name] != DBNull.Value)
            {
                workflowStepRun.ServiceName = (string)record[WorkflowStepRunsTable50.ServiceNameColumn.Name];
            }

            // Throws KeyNotFoundException if the stored step id is not one of the workflow's
            // steps.
            workflowStepRun.StepConfig = workflow.Steps[(Guid)record[WorkflowStepRunsTable50.WorkflowStepIdColumn.Name]];

            if (record[WorkflowStepRunsTable50.RunConfigurationColumn.Name] != DBNull.Value)
            {
                string xml = (string)record[WorkflowStepRunsTable50.RunConfigurationColumn.Name];
                workflowStepRun.WorkflowStepRunConfiguration = XmlTools.CreateFromXmlString<WorkflowStepRunConfigurationImpl>(xml);
            }

            // Connection names are cast without a DBNull check, so these columns are expected to
            // be non-null.
            workflowStepRun.SourceConnectionName = (string)record[WorkflowStepRunsTable50.SourceConnectionNameColumn.Name];
            workflowStepRun.TargetConnectionName = (string)record[WorkflowStepRunsTable50.TargetConnectionNameColumn.Name];
            if (record[WorkflowStepRunsTable50.StartTimeColumn.Name] != DBNull.Value)
            {
                workflowStepRun.StartTime = (DateTime)record[WorkflowStepRunsTable50.StartTimeColumn.Name];
            }
            if (record[WorkflowStepRunsTable50.EndTimeColumn.Name] != DBNull.Value)
            {
                workflowStepRun.EndTime = (DateTime)record[WorkflowStepRunsTable50.EndTimeColumn.Name];
            }
            if (record[WorkflowStepRunsTable50.ErrorMessageColumn.Name] != DBNull.Value)
            {
                workflowStepRun.ErrorMessage = (string)record[WorkflowStepRunsTable50.ErrorMessageColumn.Name];
            }
            // Counters are restored in one of two ways. If execution storage exists for this step
            // run, they are read as stored. If not, each test-mode counter is rebuilt so it no
            // longer updates in test mode.
            if (record[WorkflowStepRunsTable50.CountersColumn.Name] != DBNull.Value)
            {
                string xml = (string)record[WorkflowStepRunsTable50.CountersColumn.Name];
                if (executionStorageManager.IsWorkflowStepExecutionStorageExists(workflowStepRun.WorkflowRunId, workflowStepRun.StepRunId))
                {
                    // Reads directly into the run's existing Counters collection instead of
                    // replacing it.
                    XmlTools.ReadInOuterScope(xml, workflowStepRun.Counters, (r, col) => col.ReadXml(r));
                }
                else
                {
                    var counters = XmlTools.CreateFromXmlString<QcCounterCollection>(xml);
                    this.DisableTestModeCounters(workflowStepRun.Counters, counters);
                }
            }
            return workflowStepRun;
        }

        /// <summary>
        /// Builds a mapping run. The pair ids, connection ids, names and object types are cast
        /// without DBNull checks, so those columns must be non-null.
        /// </summary>
        private MappingSyncHistoryRun51 CreateMappingRun(IDataRecord record)
        {
            var mappingRun = new MappingSyncHistoryRun51();
            mappingRun.RunId = (long)record[MappingRunsTable50.RunIdColumn.Name];
            mappingRun.ServiceId = (Guid)record[MappingRunsTable50.ServiceIdColumn.Name];
            if (record[MappingRunsTable50.ServiceNameColumn.Name] != DBNull.Value)
            {
                mappingRun.ServiceName = (string)record[MappingRunsTable50.ServiceNameColumn.Name];
            }
            if (record[MappingRunsTable50.IsUnmappingRunColumn.Name] != DBNull.Value)
            {
                mappingRun.IsUnmappingRun = true;
            }
            mappingRun.LinkedConnectionsPairId = (Guid)record[MappingRunsTable50.LinkedConnectionsPairIdColumn.Name];
            mappingRun.LinkedObjectTypesPairId = (Guid)record[MappingRunsTable50.LinkedObjectTypesPairIdColumn.Name];
            mappingRun.Connection1Id = (Guid)record[MappingRunsTable50.Connection1IdColumn.Name];
            mappingRun.Connection2Id = (Guid)record[MappingRunsTable50.Connection2IdColumn.Name];
            mappingRun.Connection1Name = (string)record[MappingRunsTable50.Connection1NameColumn.Name];
            mappingRun.Connection2Name = (string)record[MappingRunsTable50.Connection2NameColumn.Name];
            mappingRun.ObjectType1 = (string)record[MappingRunsTable50.ObjectType1Column.Name];
            mappingRun.ObjectType2 = (string)record[MappingRunsTable50.ObjectType2Column.Name];
            if (record[MappingRunsTable50.StartTimeColumn.Name] != DBNull.Value)
            {
                mappingRun.StartTime = (DateTime)record[MappingRunsTable50.StartTimeColumn.Name];
            }
            if (record[MappingRunsTable50.EndTimeColumn.Name] != DBNull.Value)
            {
                mappingRun.EndTime = (DateTime)record[MappingRunsTable50.EndTimeColumn.Name];
            }
            if (record[MappingRunsTable50.IsScheduledColumn.Name] != DBNull.Value)
            {
                mappingRun.IsScheduled = true;
            }
            if (record[MappingRunsTable50.ErrorMessageColumn.Name] != DBNull.Value)
            {
                mappingRun.ErrorMessage = (string)record[MappingRunsTable50.ErrorMessageColumn.Name];
            }
            // Same counter rule as for step runs, keyed by the mapping run id only.
            if (record[MappingRunsTable50.CountersColumn.Name] != DBNull.Value)
            {
                string xml = (string)record[MappingRunsTable50.CountersColumn.Name];
                if (executionStorageManager.IsMappingExecutionStorageExists(mappingRun.RunId))
                {
                    XmlTools.ReadInOuterScope(xml, mappingRun.Counters, (r, col) => col.ReadXml(r));
                }
                else
                {
                    var counters = XmlTools.CreateFromXmlString<QcCounterCollection>(xml);
                    this.DisableTestModeCounters(mappingRun.Counters, counters);
                }
            }

            if (record[MappingRunsTable50.RunConfigurationColumn.Name] != DBNull.Value)
            {
                string xml = (string)record[MappingRunsTable50.RunConfigurationColumn.Name];
                mappingRun.MappingRunConfiguration = XmlTools.CreateFromXmlString<MappingRunConfigurationImpl>(xml);
            }

            return mappingRun;
        }

        /// <summary>
        /// Copies every counter from sourceCollection into targetCollection, keeping their order.
        /// Test-mode counters become new instances with the same descriptor, value and completion
        /// but updateInTestMode false. All other counters are added as the same instances. Nothing
        /// already in targetCollection is removed.
        /// </summary>
        private void DisableTestModeCounters(QcCounterCollection targetCollection, QcCounterCollection sourceCollection)
        {
            foreach (IQcCounter counter in sourceCollection)
            {
                if (QcCounterCollectionUtils.IsTestModeCounter(counter))
                {
                    targetCollection.Add(new QcCounterImpl(counter.Descriptor, counter.Value, counter.IsCompleted, isCounterResultsAvailable: false));
                }
                else
                {
                    targetCollection.Add(counter);
                }
            }
        }

        /// <summary>
        /// Builds an operation from a row of the operations table. Workflow run and step run ids
        /// stay unset when null, which is how operations outside any workflow run are stored.
        /// </summary>
        private IOperationResult CreateOperationResult(IDataRecord record)
        {
            SyncHistoryOperation result = new SyncHistoryOperation();
            result.Id = (long)record[OperationsTable52.IdColumn.Name];
            if (record[OperationsTable52.WorkflowRunIdColumn.Name] != DBNull.Value)
            {
                result.WorkflowRunId = (long)record[OperationsTable52.WorkflowRunIdColumn.Name];
            }
            if (record[OperationsTable52.WorkflowStepRunIdColumn.Name] != DBNull.Value)
            {
                result.WorkflowStepRunId = (long)record[OperationsTable52.WorkflowStepRunIdColumn.Name];
            }
            result.ServiceId = (Guid)record[OperationsTable52.ServiceIdColumn.Name];
            if (record[OperationsTable52.ServiceNameColumn.Name] != DBNull.Value)
            {
                result.ServiceName = (string)record[OperationsTable52.ServiceNameColumn.Name];
            }
            result.SourceConnectionId = (Guid)record[OperationsTable52.SourceConnectionIdColumn.Name];
            result.TargetConnectionId = (Guid)record[OperationsTable52.TargetConnectionIdColumn.Name];
            if (record[OperationsTable52.SourceObjectColumn.Name] != DBNull.Value)
            {
                result.SourceObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record[OperationsTable52.SourceObjectColumn.Name]);
            }
            if (record[OperationsTable52.TargetObjectColumn.Name] != DBNull.Value)
            {
                result.TargetObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record[OperationsTable52.TargetObjectColumn.Name]);
            }
            if (record[OperationsTable52.RequestColumn.Name] != DBNull.Value)
            {
                result.OperationRequest = XmlTools.CreateFromXmlString<Request>((string)record[OperationsTable52.RequestColumn.Name]);
            }
            // The type column is unboxed as a byte before the enum cast.
            result.Type = (OperationType)(byte)record[OperationsTable52.OperationTypeColumn.Name];
            result.OperationTime = (DateTime)record[OperationsTable52.TimeColumn.Name];
            if (record[OperationsTable52.ErrorMessageColumn.Name] != DBNull.Value)
            {
                result.ErrorMessage = (string)record[OperationsTable52.ErrorMessageColumn.Name];
            }
            return result;
        }

        /// <summary>
        /// Builds a mapping operation from a joined row. workflowStepMappingOperation chooses which
        /// run's column set the row carries. The ids of the other kind stay 0, for example a
        /// mapping-run operation has WorkflowRunId 0 and WorkflowStepRunId 0.
        /// </summary>
        private IMappingOperationResult CreateMappingOperationResult(IDataRecord record, bool workflowStepMappingOperation)
        {
            long workflowRunId = 0;
            long stepRunId = 0;
            long mappingRunId = 0;
            Guid serviceId = Guid.Empty;
            string serviceName = null;
            Guid sourceConnectionId = Guid.Empty;
            Guid targetConnectionId = Guid.Empty;
            if (workflowStepMappingOperation)
            {
                workflowRunId = (long)record[WorkflowStepRunsTable50.WorkflowRunIdColumn.Name];
                stepRunId = (long)record[WorkflowStepRunsTable50.RunIdColumn.Name];
                serviceId = (Guid)record[WorkflowStepRunsTable50.ServiceIdColumn.Name];
                if (record[WorkflowStepRunsTable50.ServiceNameColumn.Name] != DBNull.Value)
                {
                    serviceName = (string)record[WorkflowStepRunsTable50.ServiceNameColumn.Name];
                }
                sourceConnectionId = (Guid)record[WorkflowStepRunsTable50.SourceConnectionIdColumn.Name];
                targetConnectionId = (Guid)record[WorkflowStepRunsTable50.TargetConnectionIdColumn.Name];
            }
            else
            {
                mappingRunId = (long)record[MappingRunsTable50.RunIdColumn.Name];
                serviceId = (Guid)record[MappingRunsTable50.ServiceIdColumn.Name];
                if (record[MappingRunsTable50.ServiceNameColumn.Name] != DBNull.Value)
                {
                    serviceName = (string)record[MappingRunsTable50.ServiceNameColumn.Name];
                }
                // For mapping runs, connection 1 is used as the source and connection 2 as the
                // target.
                sourceConnectionId = (Guid)record[MappingRunsTable50.Connection1IdColumn.Name];
                targetConnectionId = (Guid)record[MappingRunsTable50.Connection2IdColumn.Name];
            }
            SyncHistoryMappingOperation result = new SyncHistoryMappingOperation(sourceConnectionId, targetConnectionId);
            result.WorkflowRunId = workflowRunId;
            result.WorkflowStepRunId = stepRunId;
            result.MappingRunId = mappingRunId;
            result.ServiceId = serviceId;
            result.ServiceName = serviceName;
            result.Id = (long)record[MappingOperationsTable50.IdColumn.Name];
            // Both source and target objects are deserialized without a DBNull check, so mapping
            // operation rows must carry both.
            result.SourceObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record[MappingOperationsTable50.SourceObjectColumn.Name]);
            result.TargetObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record[MappingOperationsTable50.TargetObjectColumn.Name]);
            result.MappingType = (QcMappingType)(byte)record[MappingOperationsTable50.MappingTypeColumn.Name];
            result.OperationTime = (DateTime)record[MappingOperationsTable50.TimeColumn.Name];
            return result;
        }

        /// <summary>
        /// Returns null when the run is missing or its configuration is null or empty, so callers
        /// can tell a missing configuration apart from a parse failure.
        /// </summary>
        private Workflow GetWorkflowRunConfiguration(long runId, IQcDbConnection dbConnection)
        {
            var filter = new EqualColumnFilter(WorkflowRunsTable50.RunIdColumn, runId);
            string xml = dbConnection.SelectScalar<string>(workflowRunsTable.TableName, WorkflowRunsTable50.WorkflowConfigColumn, filter);
            return !string.IsNullOrEmpty(xml) ? XmlTools.CreateFromXmlString<Workflow>(xml) : null;
        }

        /// <summary>
        /// resultsLimit -1 is the default passed to SelectResultsLimit. No column list is given, so
        /// all columns are selected, including the workflow configuration and HasErrorCounters that
        /// CreateWorkflowRun needs.
        /// </summary>
        private IEnumerable<WorkflowSyncHistoryRun51> GetWorkflowRuns(ColumnFilter[] filter, int resultsLimit = -1)
        {
            TableColumn orderByColumn = WorkflowRunsTable50.StartTimeColumn;
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                // The limit is set on the connection before Select, so it applies to this query.
                dbConnection.SelectResultsLimit = resultsLimit;
                foreach (IDataRecord reader in dbConnection.Select(workflowRunsTable.TableName, filter, orderByColumn, OrderBy.Asc))
                {
                    yield return CreateWorkflowRun(reader);
                }
            }
        }

        private int GetWorkflowRunsCount(ColumnFilter[] filter)
        {
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                return dbConnection.SelectCount(workflowRunsTable.TableName, filter);
            }
        }

        private IEnumerable<MappingSyncHistoryRun51> GetMappingRuns(ColumnFilter[] filter)
        {
            TableColumn orderByColumn = MappingRunsTable50.StartTimeColumn;
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                foreach (IDataRecord reader in dbConnection.Select(mappingRunsTable.TableName, selectMappingRunColumns, filter, orderByColumn, OrderBy.Asc))
                {
                    yield return CreateMappingRun(reader);
                }
            }
        }

        private int GetMappingRunsCount(ColumnFilter[] filter)
        {
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                return dbConnection.SelectCount(mappingRunsTable.TableName, filter);
            }
        }

        /// <summary>
        /// Gets the operations for the specified step run.
        /// </summary>
        /// <param name="workflowRunId">The identifier of the workflow run to look for the step run results.</param>
        /// <param name="stepRunId">The identifier of the step run to get the operations results from.</param>
        /// <returns>The operation for the specified step run.</returns>
        /// <exception cref="FormatException">Thrown if unexpected exception occurs during deserialization of the result.</exception>
        /// <exception cref="OverflowException">Thrown if overflow occurs during deserialization of the result.</exception>
        /// <exception cref="ArgumentException">Thrown if workflowRunId is outside the range of the workflow run records id range in the database, or stepRunId is outside the range of the step run records id range in the database</exception>
        /// <exception cref="SyncHistoryDbCorruptionException">Thrown if the execution_history database content corruption is detected.</exception>
        public IEnumerable<IOperationResult> GetOperationResults(long workflowRunId, long stepRunId)
        {
            // ParentId null limits the results to root operations. Nested ones are fetched
            // separately through GetNestedOperationValues.
            var filter = new ColumnFilter[]
            {
                new EqualColumnFilter(OperationsTable52.WorkflowRunIdColumn, workflowRunId),
                new EqualColumnFilter(OperationsTable52.WorkflowStepRunIdColumn, stepRunId),
                new IsNullColumnFilter(OperationsTable52.ParentIdColumn),
            };

            var result = GetOperationResults(filter);
            return result;
        }
        
        /// <summary>
        /// Gets the operations that are not related to any workflow run.
        /// </summary>
        /// <returns>The operations that are not related to any workflow run.</returns>
        /// <exception cref="FormatException">Thrown if unexpected exception occurs during deserialization of the result.</exception>
        /// <exception cref="OverflowException">Thrown if overflow occurs during deserialization of the result.</exception>
        /// <exception cref="SyncHistoryDbCorruptionException">Thrown if the execution_history database content corruption is detected.</exception>
        public IEnumerable<IOperationResult> GetNotWorkflowRunOperationResults()
        {
            // All three must be null: no workflow run, no step run and no parent, so only
            // standalone root operations are returned.
            var filter = new IsNullColumnFilter[]
            {
                new IsNullColumnFilter(OperationsTable52.WorkflowRunIdColumn),
                new IsNullColumnFilter(OperationsTable52.WorkflowStepRunIdColumn),
                new IsNullColumnFilter(OperationsTable52.ParentIdColumn),
            };

            var result = GetOperationResults(filter);
            return result;
        }

        /// <summary>
        /// Gets the number of operations that are not related to any workflow run.
        /// </summary>
        /// <returns>An integer value that represents a count of operations that are not related to any workflow run.</returns>
        /// <exception cref="QcDbException">Thrown if database operation failed due to this exception.</exception>
        public int GetNotWorkflowRunOperationResultsCount()
        {
            // The same filter as GetNotWorkflowRunOperationResults, so the count matches what that
            // method yields.
            var filter = new IsNullColumnFilter[]
            {
                new IsNullColumnFilter(OperationsTable52.WorkflowRunIdColumn),
                new IsNullColumnFilter(OperationsTable52.WorkflowStepRunIdColumn),
                new IsNullColumnFilter(OperationsTable52.ParentIdColumn),
            };

            return GetOperationResultsCount(filter);
        }

        /// <summary>
        /// Builds "select * from (step runs subquery) inner join mapping operations". The steps
        /// filter goes inside the subquery with its own SQL parameters. The operation and property
        /// filters are passed separately to GetFilteredQueryResult together with the time ordering.
        /// The caller owns dbConnection and keeps it open while this sequence is read.
        /// </summary>
        private IEnumerable<IMappingOperationResult> GetWorkflowStepMappingOperationResults(
            ColumnFilter[] stepsFilter, 
            ColumnFilter[] operationsFilter, 
            PropertyFilter[] propertyFilters,
            bool isSourceObjectFilter,
            IQcDbConnection dbConnection)
        {
            // Stays an empty array when stepsFilter is empty, since BuildFilterExpression is then
            // never called.
            SqlParameter[] stepsFilterSqlParams = EmptyArray<SqlParameter>.Instance;
            var commandBuilder = new StringBuilder();
            commandBuilder.Append("select * from ");
            commandBuilder.AppendFormat(
                "(select {0} from [{1}]{2}) as workflowStepRuns ",
                TableColumnUtils.GetConcatenatedColumnsString(selectWorkflowStepRunColumnsForOperations),
                workflowStepRunsTable.TableName,
                stepsFilter.Length != 0 ? string.Format(" where {0}", ColumnFilterUtils.BuildFilterExpression(stepsFilter, out stepsFilterSqlParams)) : string.Empty);
            commandBuilder.AppendFormat("inner join [{0}] ", mappingOperationsTable.TableName);
            // The join matches on the step run id alone. The workflow run id only takes part
            // through the steps filter.
            commandBuilder.AppendFormat(
                "on workflowStepRuns.{0} = {1}",
                WorkflowStepRunsTable50.RunIdColumn.Name,
                MappingOperationsTable50.WorkflowStepRunIdColumn.Name);
            
            var allOperationsFilter = new List<ColumnFilter>(operationsFilter.Length + propertyFilters.Length);
            allOperationsFilter.AddRange(operationsFilter);
            // Property filters are turned into filters on either the source or the target object
            // column, depending on isSourceObjectFilter.
            if (propertyFilters.Length != 0)
            {
                IEnumerable<ColumnFilter> systemEntryFilters = isSourceObjectFilter
                    ? ColumnFilterUtils.CreateSystemEntryColumnFilters(propertyFilters, MappingOperationsTable50.SourceObjectColumn)
                    : ColumnFilterUtils.CreateSystemEntryColumnFilters(propertyFilters, MappingOperationsTable50.TargetObjectColumn);
                allOperationsFilter.AddRange(systemEntryFilters);
            }

            string query = commandBuilder.ToString();
            ColumnFilter[] filter = allOperationsFilter.ToArray();

            TableColumn orderByColumn = MappingOperationsTable50.TimeColumn;
            foreach (IDataRecord reader in dbConnection.GetFilteredQueryResult(query, stepsFilterSqlParams, filter, orderByColumn, OrderBy.Asc))
            {
                yield return CreateMappingOperationResult(reader, workflowStepMappingOperation: true);
            }
        }

        /// <summary>
        /// The mapping-run counterpart of GetWorkflowStepMappingOperationResults. The mapping runs
        /// filter goes inside the subquery, and the join is on the mapping run id.
        /// </summary>
        private IEnumerable<IMappingOperationResult> GetMappingRunsMappingOperationResults(
            ColumnFilter[] mappingRunsFilter, 
            ColumnFilter[] operationsFilter, 
            PropertyFilter[] propertyFilters,
            bool isSourceObjectFilter,
            IQcDbConnection dbConnection)
        {
            SqlParameter[] mappingRunsFilterSqlParams = EmptyArray<SqlParameter>.Instance;
            var commandBuilder = new StringBuilder();
            commandBuilder.Append("select * from ");
            commandBuilder.AppendFormat(
                "(select {0} from [{1}]{2}) as mappingRuns ",
                TableColumnUtils.GetConcatenatedColumnsString(selectMappingRunColumnsForOperations),
                mappingRunsTable.TableName,
                mappingRunsFilter.Length != 0 ? string.Format(" where {0}", ColumnFilterUtils.BuildFilterExpression(mappingRunsFilter, out mappingRunsFilterSqlParams)) : string.Empty);
            commandBuilder.AppendFormat("inner join [{0}] ", mappingOperationsTable.TableName);
            commandBuilder.AppendFormat(
                "on mappingRuns.{0} = {1}",
                MappingRunsTable50.RunIdColumn.Name,
                MappingOperationsTable50.MappingRunIdColumn.Name);

            var allOperationsFilter = new List<ColumnFilter>(operationsFilter.Length + propertyFilters.Length);
            allOperationsFilter.AddRange(operationsFilter);
            if (propertyFilters.Length != 0)
            {
                IEnumerable<ColumnFilter> systemEntryFilters = isSourceObjectFilter
                    ? ColumnFilterUtils.CreateSystemEntryColumnFilters(propertyFilters, MappingOperationsTable50.SourceObjectColumn)
                    : ColumnFilterUtils.CreateSystemEntryColumnFilters(propertyFilters, MappingOperationsTable50.TargetObjectColumn);
                allOperationsFilter.AddRange(systemEntryFilters);
            }

            string query = commandBuilder.ToString();
            ColumnFilter[] filter = allOperationsFilter.ToArray();

            TableColumn orderByColumn = MappingOperationsTable50.TimeColumn;
            foreach (IDataRecord reader in dbConnection.GetFilteredQueryResult(query, mappingRunsFilterSqlParams, filter, orderByColumn, OrderBy.Asc))
            {
                yield return CreateMappingOperationResult(reader, workflowStepMappingOperation: false);
            }
        }

        /// <summary>
        /// Opens its own connection and keeps it open while the results are enumerated. The run id
        /// filter is placed inside the subquery.
        /// </summary>
        private IEnumerable<IMappingOperationResult> GetOneMappingRunMappingOperationResults(long mappingRunId, ColumnFilter[] operationsFilter)
        {
            var mappingRunsFilter = new EqualColumnFilter[]
            {
                new EqualColumnFilter(MappingRunsTable50.RunIdColumn, mappingRunId)
            };

            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                const bool isSourceObjectPropertyFilter = true;
                foreach (var opResult in GetMappingRunsMappingOperationResults(mappingRunsFilter, operationsFilter, new PropertyFilter[] { }, isSourceObjectPropertyFilter, dbConnection))
                {
                    yield return opResult;
                }
            }
        }

        /// <summary>
        /// Checks if the current value equals to first column value or not in QC two columns table.
        /// </summary>
        /// <typeparam name="T">A type of both values.</typeparam>
        /// <param name="value">A specified value.</param>
        /// <param name="twoColumnsArray">A array that should contains both table columns.</param>
        /// <param name="record">An IDataRecord contains both tabe columns values.</param>
        /// <returns>True if current value equals to first column value and false otherwise.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if value does not equal to both columns values.</exception>
        /// <exception cref="InvalidOperationException">Thrown if twoColumnsArray does not contain exactly two columns.</exception>
        private static bool IsFirstColumnValue<T>(T value, TableColumn[] twoColumnsArray, IDataRecord record)
        {
            if (twoColumnsArray.Length != 2)
            {
                throw new InvalidOperationException();
            }
            IEqualityComparer<T> comparer = EqualityComparer<T>.Default;
            // The unboxing cast needs T to match the stored column type exactly. For example, a
            // long column read as int fails.
            if (comparer.Equals(value, (T)record[twoColumnsArray[0].Name]))
            {
                return true;
            }
            else if (comparer.Equals(value, (T)record[twoColumnsArray[1].Name]))
            {
                return false;
            }
            else
            {
                throw new ArgumentOutOfRangeException("value");
            }
        }

        /// <summary>
        /// Limits a message to maxErrorMessageStringLength characters. For example, a
        /// 1500-character message keeps its first 1024 characters, while null or shorter strings
        /// are returned unchanged.
        /// </summary>
        private string CutErrorMessage(string errorMessage)
        {
            if (errorMessage != null && errorMessage.Length > SyncHistoryDbManager52.maxErrorMessageStringLength)
            {
                return errorMessage.Substring(0, SyncHistoryDbManager52.maxErrorMessageStringLength);
            }
            else
            {
                return errorMessage;
            }
        }
    }
}
