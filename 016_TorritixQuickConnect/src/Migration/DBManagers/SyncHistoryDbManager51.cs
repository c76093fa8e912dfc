/*
 * Reads stored sync history from database tables and turns each row into run or operation objects.
 * It covers workflow runs, workflow step runs, mapping runs, operations, mapping operations and
 * reference operations. Most queries are iterators, so the connection from the provider opens on
 * the first MoveNext and closes when enumeration ends or the enumerator is disposed. The count
 * methods and the single-argument configuration lookup open and close their connection inside the
 * call. XML columns are deserialized with XmlTools. The execution storage manager decides how each
 * run's counters are loaded: counters are read as stored when storage for that run exists, and
 * otherwise test-mode counters are rebuilt.
 */
using UnifiedConnectorModel = Torritix.QuickConnect.UnifiedConnectorModel;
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
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using sm = Torritix.QuickConnect.ServiceModel;
using NLog;


namespace Torritix.QuickConnect.Migration.DBManagers
{
    /// <summary>
    /// Holds no per-query state besides its two injected dependencies, and each public query opens
    /// its own connection. One instance can therefore serve several queries in sequence, as long as
    /// every enumerator is disposed so that its connection closes.
    /// </summary>
    public class SyncHistoryDbManager51
    {
        /// <summary>
        /// Source of a fresh IQcDbConnection for every query. The connection is disposed by the
        /// using block of the method that created it.
        /// </summary>
        private readonly IQcDbConnectionProvider connectionProvider;
        /// <summary>
        /// Consulted only while building run objects whose counters column is not null. It decides
        /// whether stored counters are read as-is or rebuilt with test-mode counters changed.
        /// </summary>
        private readonly IExecutionStorageManager executionStorageManager;

        /// <summary>
        /// Both dependencies are stored without checks. A null connection provider fails on the
        /// first query, and a null storage manager fails only when a run with counters is read.
        /// </summary>
        public SyncHistoryDbManager51(IQcDbConnectionProvider connectionProvider, IExecutionStorageManager executionStorageManager)
        {
            this.connectionProvider = connectionProvider;
            this.executionStorageManager = executionStorageManager;
        }

        // We try to avoid asserting errors if MRI (mapping runs info) has incorrectly truncated (too long)
        // error message
        private const int maxErrorMessageStringLength = 1024;

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private const int clearRunHistoryCommandTimeoutSec = 0; // infinite timeout

        #region Workflow finished runs:

        /// <summary>
        /// Static field initializers run in the order they are written. Each table passed to a
        /// later constructor, such as workflowRunsTable into WorkflowStepRunsTable50, must
        /// therefore be declared above it, or that constructor would receive null.
        /// </summary>
        private static readonly WorkflowRunsTable50 workflowRunsTable = new WorkflowRunsTable50();
        private static readonly WorkflowStepRunsTable50 workflowStepRunsTable = new WorkflowStepRunsTable50(workflowRunsTable);
        private static readonly MappingRunsTable50 mappingRunsTable = new MappingRunsTable50();
        private static readonly OperationsTable50 operationsTable = new OperationsTable50(workflowStepRunsTable);
        private static readonly ReferenceOperationsTable50 referenceOperationsTable = new ReferenceOperationsTable50();
        private static readonly MappingOperationsTable50 mappingOperationsTable = new MappingOperationsTable50(workflowStepRunsTable, mappingRunsTable);

        /// <summary>
        /// A run counts as finished when its end time is not null, so runs still in progress are
        /// left out. Rows come back in ascending start time through GetWorkflowRuns. Nothing
        /// touches the database until the result is enumerated.
        /// </summary>
        public IEnumerable<WorkflowSyncHistoryRun51> GetFinishedWorkflowRuns()
        {
            ColumnFilter[] filter = new ColumnFilter[] { new IsNotNullColumnFilter(WorkflowRunsTable50.EndTimeColumn) };

            return this.GetWorkflowRuns(filter);
        }

        /// <summary>
        /// Uses the same end-time filter as GetFinishedWorkflowRuns, so the count covers the same
        /// rows that enumeration would return at that moment. Unlike enumeration, it runs at once
        /// on its own connection.
        /// </summary>
        public int GetFinishedWorkflowRunsCount()
        {
            ColumnFilter[] filter = new ColumnFilter[] { new IsNotNullColumnFilter(WorkflowRunsTable50.EndTimeColumn) };

            return this.GetWorkflowRunsCount(filter);
        }

        /// <summary>
        /// Lists exactly the columns that CreateWorkflowStepRun reads from each record. A new read
        /// in that method needs its column added here, or the record lookup fails at run time.
        /// </summary>
        private static readonly TableColumn[] selectWorkflowStepRunColumns = new TableColumn[]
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

        /// <summary>
        /// Yields nothing when the workflow run has no stored configuration. Each step row is
        /// matched to its step definition inside the deserialized workflow, so the configuration
        /// must be read before the steps.
        /// </summary>
        public IEnumerable<WorkflowStepSyncHistoryRun51> GetWorkflowStepRuns(long workflowRunId)
        {
            using (IQcDbConnection dbConnection = this.connectionProvider.CreateDbConnection())
            {
                // Reuses the same open connection for the configuration lookup instead of opening
                // a second one while this iterator holds the first.
                Workflow workflow = this.GetWorkflowRunConfiguration(workflowRunId, dbConnection);
                // A null here means the configuration column was null or empty. In that case the
                // step rows are never queried and the sequence is empty.
                if (workflow != null)
                {
                    EqualColumnFilter filter = new EqualColumnFilter(WorkflowStepRunsTable50.WorkflowRunIdColumn, workflowRunId);
                    TableColumn orderByColumn = WorkflowStepRunsTable50.StartTimeColumn;
                    // Selects only the step runs of this workflow run, with the earliest start
                    // time first. Every record is built against the same workflow object.
                    foreach (IDataRecord record in dbConnection.Select(workflowStepRunsTable.TableName,
                            selectWorkflowStepRunColumns, filter, orderByColumn, OrderBy.Asc))
                    {
                        yield return CreateWorkflowStepRun(record, workflow);
                    }
                }
            }
        }

        #endregion

        #region Mapping finished runs:

        /// <summary>
        /// Lists exactly the columns CreateMappingRun reads. The column set and that method must be
        /// changed together.
        /// </summary>
        private static readonly TableColumn[] selectMappingRunColumns = new TableColumn[] 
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

        /// <summary>
        /// A mapping run is finished when its end time is set. Results are ordered by start time
        /// ascending and are read lazily on a connection opened at enumeration.
        /// </summary>
        public IEnumerable<MappingSyncHistoryRun51> GetFinishedMappingRuns()
        {
            ColumnFilter[] filter = new ColumnFilter[] { new IsNotNullColumnFilter(MappingRunsTable50.EndTimeColumn) };

            return this.GetMappingRuns(filter);
        }

        /// <summary>
        /// Same end-time filter as GetFinishedMappingRuns, evaluated immediately on a connection
        /// that closes before returning.
        /// </summary>
        public int GetFinishedMappingRunsCount()
        {
            ColumnFilter[] filter = new ColumnFilter[] { new IsNotNullColumnFilter(MappingRunsTable50.EndTimeColumn) };

            return this.GetMappingRunsCount(filter);
        }

        #endregion

        #region Operations for workflow (steps) runs:

        /// <summary>
        /// Only the step-run columns needed to describe an operation's owner. They form the inner
        /// subquery that operation queries join against, and the outer select * exposes them next
        /// to the operation columns.
        /// </summary>
        private static readonly TableColumn[] selectWorkflowStepRunColumnsForOperations = new TableColumn[]
        {
            WorkflowStepRunsTable50.WorkflowRunIdColumn,
            WorkflowStepRunsTable50.RunIdColumn,
            WorkflowStepRunsTable50.ServiceIdColumn,
            WorkflowStepRunsTable50.ServiceNameColumn,
            WorkflowStepRunsTable50.SourceConnectionIdColumn,
            WorkflowStepRunsTable50.TargetConnectionIdColumn,
        };

        /// <summary>
        /// Mapping-run counterpart of the step-run column list. It covers what
        /// CreateMappingOperationResult reads when its flag is false.
        /// </summary>
        private static readonly TableColumn[] selectMappingRunColumnsForOperations = new TableColumn[]
        {
            MappingRunsTable50.RunIdColumn,
            MappingRunsTable50.ServiceIdColumn,
            MappingRunsTable50.ServiceNameColumn,
            MappingRunsTable50.Connection1IdColumn,
            MappingRunsTable50.Connection2IdColumn,
        };

        /// <summary>
        /// Opens a connection, reads and deserializes the workflow configuration of one workflow
        /// run, and closes the connection before returning. It returns null when no configuration
        /// is stored.
        /// </summary>
        public Workflow GetWorkflowRunConfiguration(long runId)
        {
            using (IQcDbConnection dbConnection = this.connectionProvider.CreateDbConnection())
            {
                return GetWorkflowRunConfiguration(runId, dbConnection);
            }
        }

        /// <summary>
        /// Returns mapping operations of one step of one workflow run, matched on both the workflow
        /// run id and the step run id. The result is ordered by operation time.
        /// </summary>
        public IEnumerable<IMappingOperationResult> GetMappingOperationResults(
            long workflowRunId, long stepRunId)
        {
            EqualColumnFilter[] stepsFilter = new EqualColumnFilter[]
            {
                new EqualColumnFilter(WorkflowStepRunsTable50.WorkflowRunIdColumn, workflowRunId),
                new EqualColumnFilter(WorkflowStepRunsTable50.RunIdColumn, stepRunId),
            };
            // No extra operation filter and no property filter are applied. With an empty property
            // filter array, the isSourceObjectPropertyFilter value has no effect on the query.
            ColumnFilter[] operationsFilter = EmptyArray<ColumnFilter>.Instance;
            bool isSourceObjectPropertyFilter = true;

            using (IQcDbConnection dbConnection = this.connectionProvider.CreateDbConnection())
            {
                // The inner iterator uses this connection without disposing it. The using block
                // here keeps the connection open until every result has been yielded.
                foreach (IMappingOperationResult opResult in GetWorkflowStepMappingOperationResults(stepsFilter, operationsFilter, new PropertyFilter[0], isSourceObjectPropertyFilter, dbConnection))
                {
                    yield return opResult;
                }
            }
        }

        /// <summary>
        /// Mapping operations of a standalone mapping run. It delegates to
        /// GetOneMappingRunMappingOperationResults with no operation filter, so the query runs only
        /// when the result is enumerated.
        /// </summary>
        public IEnumerable<IMappingOperationResult> GetMappingOperationResults(
            long mappingRunId)
        {
            ColumnFilter[] operationsFilter = new ColumnFilter[0];

            return this.GetOneMappingRunMappingOperationResults(mappingRunId, operationsFilter);
        }

        /// <summary>
        /// Both filters must match, so only values of the named reference attribute under this
        /// operation id are returned. No order is requested, so rows come back in whatever order
        /// the database gives.
        /// </summary>
        public IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(long operationId, string refAttrName)
        {
            TableColumn[] columns = new TableColumn[] { ReferenceOperationsTable50.SystemEntryColumn, ReferenceOperationsTable50.OperationColumn };
            List<ColumnFilter> filters = new List<ColumnFilter>();
            filters.Add(new EqualColumnFilter(ReferenceOperationsTable50.OperationIdColumn, operationId));
            filters.Add(new EqualColumnFilter(ReferenceOperationsTable50.ReferenceAttributeNameColumn, refAttrName));

            using (IQcDbConnection dbConnection = this.connectionProvider.CreateDbConnection())
            {
                // Only the system entry and operation columns are selected, which are the two
                // values each result needs.
                foreach (IDataRecord record in dbConnection.Select(referenceOperationsTable.TableName, columns, filters.ToArray()))
                {
                    // The system entry column is cast to string without a DBNull check, so a row
                    // needs it filled. The operation column is read as a byte and then converted
                    // to the enum.
                    yield return new RefAttributeOperationValue
                    {
                        ValueSystemEntry = XmlTools.CreateFromXmlString<UnifiedConnectorModel.SystemEntry>((string)record[ReferenceOperationsTable50.SystemEntryColumn.Name]),
                        AttributeOperation = (UnifiedConnectorModel.QcAttributeOperation)(byte)record[ReferenceOperationsTable50.OperationColumn.Name],
                    };
                }
            }
        }

        #endregion

        #region Private methods - common:

        /// <summary>
        /// Builds a workflow run from a full row of the workflow runs table. Run id, service id and
        /// workflow configuration are required. Service name, times and error message are optional.
        /// </summary>
        private WorkflowSyncHistoryRun51 CreateWorkflowRun(IDataRecord record)
        {
            WorkflowSyncHistoryRun51 run = new WorkflowSyncHistoryRun51();
            run.RunId = (long)record[WorkflowRunsTable50.RunIdColumn.Name];
            run.ServiceId = (Guid)record[WorkflowRunsTable50.ServiceIdColumn.Name];
            // Nullable columns are checked against DBNull first. Casting DBNull.Value directly to
            // string or DateTime would throw.
            if (record[WorkflowRunsTable50.ServiceNameColumn.Name] != DBNull.Value)
            {
                run.ServiceName = (string)record[WorkflowRunsTable50.ServiceNameColumn.Name];
            }
            // WorkflowId and WorkflowName are not stored as columns of their own here. They come
            // from the deserialized workflow configuration, which must therefore be present in
            // every row.
            Workflow workflow = XmlTools.CreateFromXmlString<Workflow>(
                    (string)record[WorkflowRunsTable50.WorkflowConfigColumn.Name]);
            run.Workflow = workflow;
            run.WorkflowId = workflow.Id;
            run.WorkflowName = workflow.Name;
            if (record[WorkflowRunsTable50.StartTimeColumn.Name] != DBNull.Value)
            {
                run.StartTime = (DateTime)record[WorkflowRunsTable50.StartTimeColumn.Name];
            }
            if (record[WorkflowRunsTable50.EndTimeColumn.Name] != DBNull.Value)
            {
                run.EndTime = (DateTime)record[WorkflowRunsTable50.EndTimeColumn.Name];
            }
            // Only the presence of a value is checked, not the value itself. Any non-null entry
            // sets IsScheduled to true, and a null leaves the default.
            if (record[WorkflowRunsTable50.IsScheduledColumn.Name] != DBNull.Value)
            {
                run.IsScheduled = true;
            }
            if (record[WorkflowRunsTable50.ErrorMessageColumn.Name] != DBNull.Value)
            {
                run.ErrorMessage = (string)record[WorkflowRunsTable50.ErrorMessageColumn.Name];
            }
            // As with IsScheduled, a non-null value of any kind marks the run as having error
            // counters.
            if (record[WorkflowRunsTable50.HasErrorCountersColumn.Name] != DBNull.Value)
            {
                run.HasErrorCounters = true;
            }
            return run;
        }

        /// <summary>
        /// Builds one step run from a row selected with selectWorkflowStepRunColumns. The workflow
        /// passed in supplies the workflow name and the step definition.
        /// </summary>
        private WorkflowStepSyncHistoryRun51 CreateWorkflowStepRun(
            IDataRecord record,
            Workflow workflow)
        {
            WorkflowStepSyncHistoryRun51 run = new WorkflowStepSyncHistoryRun51();
            run.WorkflowName = workflow.Name;
            run.WorkflowRunId = (long)record[WorkflowStepRunsTable50.WorkflowRunIdColumn.Name];
            run.StepRunId = (long)record[WorkflowStepRunsTable50.RunIdColumn.Name];
            run.ServiceId = (Guid)record[WorkflowStepRunsTable50.ServiceIdColumn.Name];
            if (record[WorkflowStepRunsTable50.ServiceNameColumn.Name] != DBNull.Value)
            {
                run.ServiceName = (string)record[WorkflowStepRunsTable50.ServiceNameColumn.Name];
            }
            // Looks up the step definition by the step id stored in the row. The step must exist
            // in the workflow configuration saved with this run.
            run.StepConfig = workflow.Steps[(Guid)record[WorkflowStepRunsTable50.WorkflowStepIdColumn.Name]];
            if (record[WorkflowStepRunsTable50.RunConfigurationColumn.Name] != DBNull.Value)
            {
                run.WorkflowStepRunConfiguration = XmlTools.CreateFromXmlString<WorkflowStepRunConfigurationImpl>(
                    (string)record[WorkflowStepRunsTable50.RunConfigurationColumn.Name]);
            }
            run.SourceConnectionName = (string)record[WorkflowStepRunsTable50.SourceConnectionNameColumn.Name];
            run.TargetConnectionName = (string)record[WorkflowStepRunsTable50.TargetConnectionNameColumn.Name];
            if (record[WorkflowStepRunsTable50.StartTimeColumn.Name] != DBNull.Value)
            {
                run.StartTime = (DateTime)record[WorkflowStepRunsTable50.StartTimeColumn.Name];
            }
            if (record[WorkflowStepRunsTable50.EndTimeColumn.Name] != DBNull.Value)
            {
                run.EndTime = (DateTime)record[WorkflowStepRunsTable50.EndTimeColumn.Name];
            }
            if (record[WorkflowStepRunsTable50.ErrorMessageColumn.Name] != DBNull.Value)
            {
                run.ErrorMessage = (string)record[WorkflowStepRunsTable50.ErrorMessageColumn.Name];
            }
            // A null counters column leaves run.Counters as initialized by the run object.
            if (record[WorkflowStepRunsTable50.CountersColumn.Name] != DBNull.Value)
            {
                string countersXml = (string)record[WorkflowStepRunsTable50.CountersColumn.Name];
                // WorkflowRunId and StepRunId are assigned above, so this storage check can use
                // them. The two branches differ only in how test-mode counters are treated.
                if (this.executionStorageManager.IsWorkflowStepExecutionStorageExists(run.WorkflowRunId, run.StepRunId))
                {
                    XmlTools.ReadInOuterScope(countersXml, run.Counters, (r, col) =>
                    {
                        col.ReadXml(r);
                    });
                }
                else
                {
                    //// Get from db and set disable test mode logic
                    QcCounterCollection run2Counters = XmlTools.CreateFromXmlString<QcCounterCollection>(countersXml);
                    // Rather than reading the XML straight into run.Counters, the collection is
                    // first deserialized separately. Each counter is then copied over so that
                    // test-mode counters can be replaced.
                    this.DisableTestModeCounters(run.Counters, run2Counters);
                }
            }
            return run;
        }

        /// <summary>
        /// Builds a mapping run from a row selected with selectMappingRunColumns. Ids, connection
        /// names and object types are cast without DBNull checks, so those columns must be filled.
        /// </summary>
        private MappingSyncHistoryRun51 CreateMappingRun(IDataRecord record)
        {
            var run = new MappingSyncHistoryRun51();
            run.RunId = (long)record[MappingRunsTable50.RunIdColumn.Name];
            run.ServiceId = (Guid)record[MappingRunsTable50.ServiceIdColumn.Name];
            if (record[MappingRunsTable50.ServiceNameColumn.Name] != DBNull.Value)
            {
                run.ServiceName = (string)record[MappingRunsTable50.ServiceNameColumn.Name];
            }
            // Presence of any non-null value marks an unmapping run; the stored value is not
            // inspected.
            if (record[MappingRunsTable50.IsUnmappingRunColumn.Name] != DBNull.Value)
            {
                run.IsUnmappingRun = true;
            }
            run.LinkedConnectionsPairId = (Guid)record[MappingRunsTable50.LinkedConnectionsPairIdColumn.Name];
            run.LinkedObjectTypesPairId = (Guid)record[MappingRunsTable50.LinkedObjectTypesPairIdColumn.Name];
            run.Connection1Id = (Guid)record[MappingRunsTable50.Connection1IdColumn.Name];
            run.Connection2Id = (Guid)record[MappingRunsTable50.Connection2IdColumn.Name];
            run.Connection1Name = (string)record[MappingRunsTable50.Connection1NameColumn.Name];
            run.Connection2Name = (string)record[MappingRunsTable50.Connection2NameColumn.Name];
            run.ObjectType1 = (string)record[MappingRunsTable50.ObjectType1Column.Name];
            run.ObjectType2 = (string)record[MappingRunsTable50.ObjectType2Column.Name];
            if (record[MappingRunsTable50.StartTimeColumn.Name] != DBNull.Value)
            {
                run.StartTime = (DateTime)record[MappingRunsTable50.StartTimeColumn.Name];
            }
            if (record[MappingRunsTable50.EndTimeColumn.Name] != DBNull.Value)
            {
                run.EndTime = (DateTime)record[MappingRunsTable50.EndTimeColumn.Name];
            }
            if (record[MappingRunsTable50.IsScheduledColumn.Name] != DBNull.Value)
            {
                run.IsScheduled = true;
            }
            if (record[MappingRunsTable50.ErrorMessageColumn.Name] != DBNull.Value)
            {
                run.ErrorMessage = (string)record[MappingRunsTable50.ErrorMessageColumn.Name];
            }
            // Same counter handling as CreateWorkflowStepRun. The storage check is keyed by the
            // mapping run id assigned at the top of this method.
            if (record[MappingRunsTable50.CountersColumn.Name] != DBNull.Value)
            {
                string countersXml = (string)record[MappingRunsTable50.CountersColumn.Name];
                if (this.executionStorageManager.IsMappingExecutionStorageExists(run.RunId))
                {
                    XmlTools.ReadInOuterScope(countersXml, run.Counters, (r, col) =>
                    {
                        col.ReadXml(r);
                    });
                }
                else
                {

                    //// Get from db and set disable test mode logic
                    QcCounterCollection dbCounters = XmlTools.CreateFromXmlString<QcCounterCollection>(countersXml);
                    // Counters go through DisableTestModeCounters on the way into run.Counters, so
                    // test-mode counters arrive rebuilt.
                    this.DisableTestModeCounters(run.Counters, dbCounters);
                }
            }
            // The run configuration is optional. When the column is null, MappingRunConfiguration
            // keeps its default.
            if (record[MappingRunsTable50.RunConfigurationColumn.Name] != DBNull.Value)
            {
                string mappingRunConfigXml = (string)record[MappingRunsTable50.RunConfigurationColumn.Name];

                run.MappingRunConfiguration = XmlTools.CreateFromXmlString<MappingRunConfigurationImpl>(mappingRunConfigXml);
            }
            return run;
        }

        /// <summary>
        /// Appends every counter from sourceCollection to targetCollection in source order and adds
        /// nothing else. For example, a source with one test-mode counter of value 5 and one normal
        /// counter adds a new QcCounterImpl with value 5, the same descriptor and completion state,
        /// and false as the last argument. The normal counter instance itself is added alongside
        /// it.
        /// </summary>
        private void DisableTestModeCounters(QcCounterCollection targetCollection, QcCounterCollection sourceCollection)
        {
            foreach (var counter in sourceCollection)
            {
                // Only counters reporting test mode are rebuilt. All other counter objects are
                // added as they are.
                if (counter.IsTestModeCounter())
                {
                    targetCollection.Add(new QcCounterImpl(counter.Descriptor, counter.Value, counter.IsCompleted, false));
                }
                else
                {
                    targetCollection.Add(counter);
                }
            }
        }

        /// <summary>
        /// Reads one row of the join between step runs and operations built in GetOperationResults.
        /// The record therefore holds columns from both tables under their plain column names.
        /// </summary>
        private IOperationResult CreateOperationResult(IDataRecord record)
        {
            var op = new SyncHistoryOperation();
            op.Id = (long)record[OperationsTable50.IdColumn.Name];
            // The workflow run id comes from the step-run half of the join. The step run id is
            // read from the operations half, and the join condition makes the two equal.
            op.WorkflowRunId = (long)record[WorkflowStepRunsTable50.WorkflowRunIdColumn.Name];
            op.WorkflowStepRunId = (long)record[OperationsTable50.WorkflowStepRunIdColumn.Name];
            op.ServiceId = (Guid)record[WorkflowStepRunsTable50.ServiceIdColumn.Name];
            if (record[WorkflowStepRunsTable50.ServiceNameColumn.Name] != DBNull.Value)
            {
                op.ServiceName = (string)record[WorkflowStepRunsTable50.ServiceNameColumn.Name];
            }
            op.SourceConnectionId = (Guid)record[WorkflowStepRunsTable50.SourceConnectionIdColumn.Name];
            op.TargetConnectionId = (Guid)record[WorkflowStepRunsTable50.TargetConnectionIdColumn.Name];
            // Source object, target object and request are optional, and each is deserialized only
            // when present. Operation type and time are read without a DBNull check.
            if (record[OperationsTable50.SourceObjectColumn.Name] != DBNull.Value)
            {
                op.SourceObject = XmlTools.CreateFromXmlString<UnifiedConnectorModel.SystemEntry>(
                    (string)record[OperationsTable50.SourceObjectColumn.Name]);
            }
            if (record[OperationsTable50.TargetObjectColumn.Name] != DBNull.Value)
            {
                op.TargetObject = XmlTools.CreateFromXmlString<UnifiedConnectorModel.SystemEntry>(
                    (string)record[OperationsTable50.TargetObjectColumn.Name]);
            }
            if (record[OperationsTable50.RequestColumn.Name] != DBNull.Value)
            {
                op.OperationRequest = XmlTools.CreateFromXmlString<Request>(
                    (string)record[OperationsTable50.RequestColumn.Name]);
            }
            // The type is stored as a byte and converted to OperationType, so the stored number
            // must match an enum member.
            op.Type = (OperationType)(byte)record[OperationsTable50.OperationTypeColumn.Name];
            op.OperationTime = (DateTime)record[OperationsTable50.TimeColumn.Name];
            if (record[OperationsTable50.ErrorMessageColumn.Name] != DBNull.Value)
            {
                op.ErrorMessage = (string)record[OperationsTable50.ErrorMessageColumn.Name];
            }
            return op;
        }

        /// <summary>
        /// Serves both join shapes. When workflowStepMappingOperation is true, the record comes
        /// from the step-run join; otherwise it comes from the mapping-run join, and the flag
        /// selects which owner columns are read.
        /// </summary>
        private IMappingOperationResult CreateMappingOperationResult(
            IDataRecord record, bool workflowStepMappingOperation)
        {
            long workflowRunId = 0;
            long workflowStepRunId = 0;
            long mappingRunId = 0;
            Guid serviceId = Guid.Empty;
            string serviceName = null;
            Guid connection1Id = Guid.Empty;
            Guid connection2Id = Guid.Empty;
            // The owner ids of the other kind stay at their defaults. For example, an operation of
            // mapping run 12 gets MappingRunId 12 with WorkflowRunId and WorkflowStepRunId 0, and
            // a step operation gets MappingRunId 0.
            if (workflowStepMappingOperation)
            {
                workflowRunId = (long)record[WorkflowStepRunsTable50.WorkflowRunIdColumn.Name];
                workflowStepRunId = (long)record[WorkflowStepRunsTable50.RunIdColumn.Name];
                serviceId = (Guid)record[WorkflowStepRunsTable50.ServiceIdColumn.Name];
                if (record[WorkflowStepRunsTable50.ServiceNameColumn.Name] != DBNull.Value)
                {
                    serviceName = (string)record[WorkflowStepRunsTable50.ServiceNameColumn.Name];
                }
                connection1Id = (Guid)record[WorkflowStepRunsTable50.SourceConnectionIdColumn.Name];
                connection2Id = (Guid)record[WorkflowStepRunsTable50.TargetConnectionIdColumn.Name];
            }
            else
            {
                mappingRunId = (long)record[MappingRunsTable50.RunIdColumn.Name];
                serviceId = (Guid)record[MappingRunsTable50.ServiceIdColumn.Name];
                if (record[MappingRunsTable50.ServiceNameColumn.Name] != DBNull.Value)
                {
                    serviceName = (string)record[MappingRunsTable50.ServiceNameColumn.Name];
                }
                connection1Id = (Guid)record[MappingRunsTable50.Connection1IdColumn.Name];
                connection2Id = (Guid)record[MappingRunsTable50.Connection2IdColumn.Name];
            }

            // For step operations the two connection ids are the step's source and target
            // connections. For mapping runs they are connection 1 and connection 2, in that order.
            var op = new SyncHistoryMappingOperation(connection1Id, connection2Id);
            op.WorkflowRunId = workflowRunId;
            op.WorkflowStepRunId = workflowStepRunId;
            op.MappingRunId = mappingRunId;
            op.ServiceId = serviceId;
            op.ServiceName = serviceName;
            op.Id = (long)record[MappingOperationsTable50.IdColumn.Name];
            // Source and target objects are cast to string with no DBNull check, so every mapping
            // operation row needs both.
            op.SourceObject = XmlTools.CreateFromXmlString<UnifiedConnectorModel.SystemEntry>(
                    (string)record[MappingOperationsTable50.SourceObjectColumn.Name]);
            op.TargetObject = XmlTools.CreateFromXmlString<UnifiedConnectorModel.SystemEntry>(
                (string)record[MappingOperationsTable50.TargetObjectColumn.Name]);

            op.MappingType = (QcMappingType)(byte)record[MappingOperationsTable50.MappingTypeColumn.Name];
            op.OperationTime = (DateTime)record[MappingOperationsTable50.TimeColumn.Name];

            return op;
        }

        /// <summary>
        /// Reads the single configuration value for this run on the caller's connection and does
        /// not dispose it. A null or empty string yields null instead of an exception, and callers
        /// such as GetWorkflowStepRuns rely on that.
        /// </summary>
        private Workflow GetWorkflowRunConfiguration(
            long runId, IQcDbConnection dbConnection)
        {
            EqualColumnFilter filter = new EqualColumnFilter(WorkflowRunsTable50.RunIdColumn, runId);
            string workflowConfigXml = dbConnection.SelectScalar<string>(
                    workflowRunsTable.TableName, WorkflowRunsTable50.WorkflowConfigColumn, filter);
            // IsNullOrEmpty covers both a missing row and a stored empty string, so neither
            // reaches the XML parser.
            if (!string.IsNullOrEmpty(workflowConfigXml))
            {
                return XmlTools.CreateFromXmlString<Workflow>(workflowConfigXml);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Shared reader behind GetFinishedWorkflowRuns. No column array is passed, while
        /// CreateWorkflowRun needs columns such as the workflow configuration and the error-counter
        /// flag.
        /// </summary>
        private IEnumerable<WorkflowSyncHistoryRun51> GetWorkflowRuns(
            ColumnFilter[] filter, int resultsLimit = -1)
        {
            TableColumn orderByColumn = WorkflowRunsTable50.StartTimeColumn;
            using (IQcDbConnection dbConnection = this.connectionProvider.CreateDbConnection())
            {
                // The limit is set on the connection before Select is called. Callers in this
                // class pass nothing, so the default of -1 is used.
                dbConnection.SelectResultsLimit = resultsLimit;
                foreach (IDataRecord record in dbConnection.Select(workflowRunsTable.TableName,
                        filter, orderByColumn, OrderBy.Asc))
                {
                    yield return CreateWorkflowRun(record);
                }
            }
        }

        /// <summary>
        /// Opens a connection just for the count and closes it before returning.
        /// </summary>
        private int GetWorkflowRunsCount(ColumnFilter[] filter)
        {
            using (var dbConnection = this.connectionProvider.CreateDbConnection())
            {
                return dbConnection.SelectCount(workflowRunsTable.TableName, filter);
            }
        }

        /// <summary>
        /// Shared reader behind GetFinishedMappingRuns. It selects only selectMappingRunColumns,
        /// ordered by start time ascending.
        /// </summary>
        private IEnumerable<MappingSyncHistoryRun51> GetMappingRuns(ColumnFilter[] filter)
        {
            TableColumn orderByColumn = MappingRunsTable50.StartTimeColumn;
            using (IQcDbConnection dbConnection = this.connectionProvider.CreateDbConnection())
            {
                foreach (IDataRecord record in dbConnection.Select(mappingRunsTable.TableName,
                        selectMappingRunColumns, filter, orderByColumn, OrderBy.Asc))
                {
                    yield return CreateMappingRun(record);
                }
            }
        }

        /// <summary>
        /// Counts mapping-run rows matching the filter on a connection that is closed before
        /// returning.
        /// </summary>
        private int GetMappingRunsCount(ColumnFilter[] filter)
        {
            using (IQcDbConnection dbConnection = this.connectionProvider.CreateDbConnection())
            {
                return dbConnection.SelectCount(mappingRunsTable.TableName, filter);
            }
        }

        #region Operations for steps run:

        #region Operation

        /// <summary>
        /// Operations of one step of one workflow run. The two equality filters target the
        /// step-runs subquery, not the operations table.
        /// </summary>
        public IEnumerable<IOperationResult> GetOperationResults(long workflowRunId, long stepRunId)
        {
            EqualColumnFilter[] filter = new EqualColumnFilter[]
            {
                new EqualColumnFilter(WorkflowStepRunsTable50.WorkflowRunIdColumn, workflowRunId),
                new EqualColumnFilter(WorkflowStepRunsTable50.RunIdColumn, stepRunId),
            };

            return this.GetOperationResults(filter);
        }

        /// <summary>
        /// Builds a query that first narrows step runs with the filter, then inner-joins the
        /// operations table on the step's RunId. Step runs without operations drop out, and each
        /// remaining operation becomes one result ordered by operation time.
        /// </summary>
        private IEnumerable<IOperationResult> GetOperationResults(ColumnFilter[] stepsFilter)
        {
            // Starts as an empty array so that an empty filter passes no SQL parameters.
            // BuildFilterExpression replaces it only when there is at least one filter.
            SqlParameter[] stepsFilterSqlParams = EmptyArray<SqlParameter>.Instance;
            StringBuilder commandBuilder = new StringBuilder();
            commandBuilder.Append("select * from ");
            // The filter text is built while the format arguments are evaluated, and it fills
            // stepsFilterSqlParams through its out parameter. The parameters must exist before the
            // query executes a few lines below. Table names go inside square brackets, and the
            // subquery is aliased so the join can qualify its RunId column.
            commandBuilder.AppendFormat("(select {0} from [{1}]{2}) as workflowStepRuns ",
                    TableColumnUtils.GetConcatenatedColumnsString(selectWorkflowStepRunColumnsForOperations),
                    workflowStepRunsTable.TableName,
                    stepsFilter.Length > 0 ?
                        string.Format(" where {0}", ColumnFilterUtils.BuildFilterExpression(stepsFilter, out stepsFilterSqlParams))
                        : string.Empty);
            // Joined with select *, so each result record holds the subquery columns followed by
            // every operations column.
            commandBuilder.AppendFormat("inner join [{0}] ", operationsTable.TableName);
            commandBuilder.AppendFormat("on workflowStepRuns.{0} = {1}",
                    WorkflowStepRunsTable50.RunIdColumn.Name,
                    OperationsTable50.WorkflowStepRunIdColumn.Name);
            string query = commandBuilder.ToString();

            TableColumn orderByColumn = OperationsTable50.TimeColumn;

            using (IQcDbConnection dbConnection = this.connectionProvider.CreateDbConnection())
            {
                // The parameters from the subquery's where clause are passed with the text. No
                // extra column filter is given, and ordering by operation time ascending is
                // requested here rather than written into the SQL.
                foreach (IDataRecord record in dbConnection.GetFilteredQueryResult(query, stepsFilterSqlParams,
                        new ColumnFilter[0], orderByColumn, OrderBy.Asc))
                {
                    yield return CreateOperationResult(record);
                }
            }
        }

        #endregion

        #region Mapping operation:

        /// <summary>
        /// Same subquery and join as GetOperationResults, but against the mapping operations table.
        /// It also accepts filters on the operations and object properties, and it reads from a
        /// connection owned by the caller.
        /// </summary>
        private IEnumerable<IMappingOperationResult> GetWorkflowStepMappingOperationResults(
                ColumnFilter[] stepsFilter, ColumnFilter[] operationsFilter,
                PropertyFilter[] propertyFilters, bool isSourceObjectFilter,
                IQcDbConnection dbConnection)
        {
            SqlParameter[] stepsFilterSqlParams = EmptyArray<SqlParameter>.Instance;
            StringBuilder commandBuilder = new StringBuilder();
            commandBuilder.Append("select * from ");
            commandBuilder.AppendFormat("(select {0} from [{1}]{2}) as workflowStepRuns ",
                    TableColumnUtils.GetConcatenatedColumnsString(selectWorkflowStepRunColumnsForOperations),
                    workflowStepRunsTable.TableName,
                    stepsFilter.Length > 0 ?
                        string.Format(" where {0}", ColumnFilterUtils.BuildFilterExpression(stepsFilter, out stepsFilterSqlParams))
                        : string.Empty);
            commandBuilder.AppendFormat("inner join [{0}] ", mappingOperationsTable.TableName);
            commandBuilder.AppendFormat("on workflowStepRuns.{0} = {1}",
                    WorkflowStepRunsTable50.RunIdColumn.Name,
                    MappingOperationsTable50.WorkflowStepRunIdColumn.Name);

            // Operation filters and converted property filters are merged into one array. That
            // array goes to GetFilteredQueryResult apart from the subquery parameters.
            List<ColumnFilter> allOperationsFilter = new List<ColumnFilter>(operationsFilter.Length + propertyFilters.Length);
            allOperationsFilter.AddRange(operationsFilter);
            if (propertyFilters.Length > 0)
            {
                // Property filters apply to a single serialized object column. The flag picks the
                // source object column when true and the target object column when false.
                IEnumerable<ColumnFilter> systemEntryColumnFilters = isSourceObjectFilter ?
                    ColumnFilterUtils.CreateSystemEntryColumnFilters(propertyFilters, MappingOperationsTable50.SourceObjectColumn)
                    : ColumnFilterUtils.CreateSystemEntryColumnFilters(propertyFilters, MappingOperationsTable50.TargetObjectColumn);
                allOperationsFilter.AddRange(systemEntryColumnFilters);
            }
            string query = commandBuilder.ToString();
            ColumnFilter[] filter = allOperationsFilter.ToArray();

            TableColumn orderByColumn = MappingOperationsTable50.TimeColumn;

            // Each joined row is built with the workflow-step flag set, so the step-run owner
            // columns are read.
            foreach (IDataRecord record in dbConnection.GetFilteredQueryResult(query, stepsFilterSqlParams,
                    filter, orderByColumn, OrderBy.Asc))
            {
                yield return CreateMappingOperationResult(record, true);
            }
        }

        /// <summary>
        /// Mapping-run version of GetWorkflowStepMappingOperationResults. It narrows mapping runs
        /// in a subquery aliased mappingRuns, joins mapping operations on the mapping run id, and
        /// orders by operation time.
        /// </summary>
        private IEnumerable<IMappingOperationResult> GetMappingRunsMappingOperationResults(
                ColumnFilter[] mappingRunsFilter, ColumnFilter[] operationsFilter,
                PropertyFilter[] propertyFilters, bool isSourceObjectFilter,
                IQcDbConnection dbConnection)
        {
            SqlParameter[] mappingRunsFilterSqlParams = EmptyArray<SqlParameter>.Instance;
            StringBuilder commandBuilder = new StringBuilder();
            commandBuilder.Append("select * from ");
            commandBuilder.AppendFormat("(select {0} from [{1}]{2}) as mappingRuns ",
                    TableColumnUtils.GetConcatenatedColumnsString(selectMappingRunColumnsForOperations),
                    mappingRunsTable.TableName,
                    mappingRunsFilter.Length > 0 ?
                        string.Format(" where {0}", ColumnFilterUtils.BuildFilterExpression(mappingRunsFilter, out mappingRunsFilterSqlParams))
                        : string.Empty);
            commandBuilder.AppendFormat("inner join [{0}] ", mappingOperationsTable.TableName);
            // Joins on the operations' mapping run id column, unlike the step variant, which joins
            // on the workflow step run id column.
            commandBuilder.AppendFormat("on mappingRuns.{0} = {1}",
                    MappingRunsTable50.RunIdColumn.Name,
                    MappingOperationsTable50.MappingRunIdColumn.Name);

            List<ColumnFilter> allOperationsFilter = new List<ColumnFilter>(operationsFilter.Length + propertyFilters.Length);
            allOperationsFilter.AddRange(operationsFilter);
            if (propertyFilters.Length > 0)
            {
                IEnumerable<ColumnFilter> systemEntryColumnFilters = isSourceObjectFilter ? 
                    ColumnFilterUtils.CreateSystemEntryColumnFilters(propertyFilters, MappingOperationsTable50.SourceObjectColumn)
                    : ColumnFilterUtils.CreateSystemEntryColumnFilters(propertyFilters, MappingOperationsTable50.TargetObjectColumn);
                allOperationsFilter.AddRange(systemEntryColumnFilters);
            }
            string query = commandBuilder.ToString();
            ColumnFilter[] filter = allOperationsFilter.ToArray();

            TableColumn orderByColumn = MappingOperationsTable50.TimeColumn;

            foreach (IDataRecord record in dbConnection.GetFilteredQueryResult(query, mappingRunsFilterSqlParams,
                    filter, orderByColumn, OrderBy.Asc))
            {
                yield return CreateMappingOperationResult(record, false);
            }
        }

        /// <summary>
        /// Restricts the mapping-runs subquery to exactly one run id. It passes no property
        /// filters, so the source-object flag of true has no effect. The connection stays open
        /// until the caller finishes enumerating.
        /// </summary>
        private IEnumerable<IMappingOperationResult> GetOneMappingRunMappingOperationResults(
            long mappingRunId, ColumnFilter[] operationsFilter)
        {
            EqualColumnFilter[] mappingRunsFilter = new EqualColumnFilter[]
            {
                new EqualColumnFilter(MappingRunsTable50.RunIdColumn, mappingRunId),
            };

            using (IQcDbConnection dbConnection = this.connectionProvider.CreateDbConnection())
            {
                foreach (IMappingOperationResult opResult in GetMappingRunsMappingOperationResults(mappingRunsFilter, operationsFilter, new PropertyFilter[0], true, dbConnection))
                {
                    yield return opResult;
                }
            }
        }

        #endregion

        #region Reference operations:

        #endregion

        #endregion

        /// <summary>
        /// Tells which of two columns holds the given value in this record. It returns true for the
        /// first column and false for the second. An array of any length other than two throws
        /// InvalidOperationException.
        /// </summary>
        private static bool IsFirstColumnValue<T>(T value, TableColumn[] twoColumnsArray, IDataRecord record)
        {
            if (twoColumnsArray.Length != 2)
            {
                throw new InvalidOperationException();
            }
            var comparer = EqualityComparer<T>.Default;
            // The first column is compared first, so a value found in both columns returns true. A
            // value found in neither throws ArgumentOutOfRangeException.
            if (comparer.Equals(value, (T)record[twoColumnsArray[0].Name])) { return true; }
            else if (comparer.Equals(value, (T)record[twoColumnsArray[1].Name])) { return false; }
            else { throw new System.ArgumentOutOfRangeException("value"); }
        }

        #endregion

        /// <summary>
        /// Keeps at most maxErrorMessageStringLength characters. A 1500-character message comes
        /// back as its first 1024 characters, while null or shorter messages are returned
        /// unchanged.
        /// </summary>
        private string CutErrorMessage(string errorMessage)
        {
            if (errorMessage != null && errorMessage.Length > maxErrorMessageStringLength)
            {
                return errorMessage.Substring(0, maxErrorMessageStringLength);
            }
            return errorMessage;
        }

    }
}
