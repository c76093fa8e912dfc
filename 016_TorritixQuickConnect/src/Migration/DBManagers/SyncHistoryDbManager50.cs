/*
 * Reads finished workflow runs, their step runs, mapping runs and the operation records logged
 * under them from the history tables, and turns each row into a run or operation object. Each
 * public query opens its own connection from the provider, and most are iterators, so the SQL runs
 * and the connection stays open only while the caller enumerates; leaving the foreach early
 * disposes it. The Create methods convert rows to objects, deserializing XML columns through
 * XmlTools. Operation queries are SQL text that joins a filtered subquery of step runs or mapping
 * runs to an operations table. Counters come back in full only when execution storage exists for
 * the run; otherwise test-mode counters are rebuilt without results.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.Migration.XmlConvertation;
using Torritix.ValbeRia.Migration.XmlConvertation;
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
    /// Instances hold only the connection provider and the execution storage manager; the table
    /// descriptors and column lists are static and shared, and every query creates its own
    /// connection, so no query state is kept between calls.
    /// </summary>
    public class SyncHistoryDbManager50
    {
        private const int clearRunHistoryCommandTimeoutSec = 0; // turn off timeout
        /// <summary>
        /// Character limit applied by CutErrorMessage: a longer message is cut to its first 1024
        /// characters.
        /// </summary>
        private const int maxErrorMessageStringLength = 1024;

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Static readonly initializers run in textual order, so each table must be declared before
        /// any table whose constructor receives it; moving workflowRunsTable below
        /// workflowStepRunsTable would pass null into that constructor.
        /// </summary>
        private static readonly WorkflowRunsTable50 workflowRunsTable = new WorkflowRunsTable50();
        private static readonly WorkflowStepRunsTable50 workflowStepRunsTable = new WorkflowStepRunsTable50(workflowRunsTable);
        private static readonly MappingRunsTable50 mappingRunsTable = new MappingRunsTable50();
        private static readonly OperationsTable50 operationsTable = new OperationsTable50(workflowStepRunsTable);
        private static readonly ReferenceOperationsTable50 referenceOperationsTable = new ReferenceOperationsTable50();
        private static readonly MappingOperationsTable50 mappingOperationsTable = new MappingOperationsTable50(workflowStepRunsTable, mappingRunsTable);

        /// <summary>
        /// Projection for GetWorkflowStepRuns. Every column that CreateWorkflowStepRun reads by
        /// name must be listed here, or the lookup on the record fails. Connection ids are not
        /// selected, so step runs carry only connection names.
        /// </summary>
        private static readonly TableColumn[] selectWorkflowStepRunColumns =
            new TableColumn[] { WorkflowStepRunsTable50.WorkflowRunIdColumn, WorkflowStepRunsTable50.RunIdColumn,
                        WorkflowStepRunsTable50.ServiceIdColumn, WorkflowStepRunsTable50.ServiceNameColumn, WorkflowStepRunsTable50.WorkflowStepIdColumn,
                        WorkflowStepRunsTable50.SourceConnectionNameColumn, WorkflowStepRunsTable50.TargetConnectionNameColumn,
                        WorkflowStepRunsTable50.StartTimeColumn, WorkflowStepRunsTable50.EndTimeColumn, WorkflowStepRunsTable50.ErrorMessageColumn,
                        WorkflowStepRunsTable50.CountersColumn, WorkflowStepRunsTable50.RunConfigurationColumn };

        /// <summary>
        /// Projection for GetFinishedMappingRuns; it must contain every column that
        /// CreateMappingRun reads by name.
        /// </summary>
        private static readonly TableColumn[] selectMappingRunColumns =
            new TableColumn[] { MappingRunsTable50.RunIdColumn, MappingRunsTable50.ServiceIdColumn, MappingRunsTable50.ServiceNameColumn, MappingRunsTable50.IsUnmappingRunColumn,
                            MappingRunsTable50.LinkedConnectionsPairIdColumn, MappingRunsTable50.LinkedObjectTypesPairIdColumn,
                            MappingRunsTable50.Connection1IdColumn, MappingRunsTable50.Connection2IdColumn, MappingRunsTable50.Connection1NameColumn, MappingRunsTable50.Connection2NameColumn,
                            MappingRunsTable50.ObjectType1Column, MappingRunsTable50.ObjectType2Column, MappingRunsTable50.StartTimeColumn, MappingRunsTable50.EndTimeColumn,
                            MappingRunsTable50.IsScheduledColumn, MappingRunsTable50.ErrorMessageColumn, MappingRunsTable50.RunConfigurationColumn, MappingRunsTable50.CountersColumn};

        /// <summary>
        /// Columns projected by the workflowStepRuns subquery in operation queries: RunId for the
        /// join, plus the step-run fields that CreateOperationResult and
        /// CreateMappingOperationResult read. The outer "select *" returns these next to the
        /// operations table's columns.
        /// </summary>
        private static readonly TableColumn[] selectWorkflowStepRunColumnsForOperations =
            new TableColumn[] { WorkflowStepRunsTable50.WorkflowRunIdColumn, WorkflowStepRunsTable50.RunIdColumn,
                        WorkflowStepRunsTable50.ServiceIdColumn, WorkflowStepRunsTable50.ServiceNameColumn,
                        WorkflowStepRunsTable50.SourceConnectionIdColumn, WorkflowStepRunsTable50.TargetConnectionIdColumn };

        /// <summary>
        /// Columns projected by the mappingRuns subquery; RunId is joined to the mapping
        /// operations' MappingRunId, and the rest feed CreateMappingOperationResult when it is
        /// called with false.
        /// </summary>
        private static readonly TableColumn[] selectMappingRunColumnsForOperations =
            new TableColumn[] { MappingRunsTable50.RunIdColumn, MappingRunsTable50.ServiceIdColumn, MappingRunsTable50.ServiceNameColumn,
                        MappingRunsTable50.Connection1IdColumn, MappingRunsTable50.Connection2IdColumn };

        private readonly IQcDbConnectionProvider connectionProvider;
        private readonly IExecutionStorageManager executionStorageManager;

        /// <summary>
        /// Neither argument is checked for null; the provider supplies a new connection for each
        /// query, and the storage manager decides how counters are read.
        /// </summary>
        public SyncHistoryDbManager50(IQcDbConnectionProvider connectionProvider, IExecutionStorageManager executionStorageManager)
        {
            this.connectionProvider = connectionProvider;
            this.executionStorageManager = executionStorageManager;
        }

        /// <summary>
        /// A run counts as finished when its EndTime is not NULL. The result is lazy and ordered by
        /// start time ascending, and it holds a connection open until enumeration ends.
        /// </summary>
        public IEnumerable<WorkflowSyncHistoryRun50> GetFinishedWorkflowRuns()
        {
            return GetWorkflowRuns(new ColumnFilter[] { new IsNotNullColumnFilter(WorkflowRunsTable50.EndTimeColumn) });
        }
        /// <summary>
        /// Uses the same "EndTime is not NULL" filter as GetFinishedWorkflowRuns but runs at once,
        /// on a connection of its own that is closed before returning.
        /// </summary>
        public int GetFinishedWorkflowRunsCount()
        {
            return GetWorkflowRunsCount(new ColumnFilter[] { new IsNotNullColumnFilter(WorkflowRunsTable50.EndTimeColumn) });
        }

        /// <summary>
        /// The workflow configuration is loaded first on the same connection, and each step row is
        /// resolved against it. When the run has no configuration (no row, NULL or empty XML), the
        /// sequence is empty and no step rows are queried.
        /// </summary>
        public IEnumerable<WorkflowStepSyncHistoryRun50> GetWorkflowStepRuns(long workflowRunId)
        {
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                Workflow workflow = GetWorkflowRunConfiguration(workflowRunId, dbConnection);
                if (workflow != null)
                {
                    var filter = new EqualColumnFilter(WorkflowStepRunsTable50.WorkflowRunIdColumn, workflowRunId);
                    TableColumn orderByColumn = WorkflowStepRunsTable50.StartTimeColumn;
                    // Step runs come back in start-time order, oldest first, with only the columns
                    // in selectWorkflowStepRunColumns.
                    foreach (var record in dbConnection.Select(workflowStepRunsTable.TableName, selectWorkflowStepRunColumns, filter, orderByColumn, OrderBy.Asc))
                    {
                        yield return CreateWorkflowStepRun(record, workflow);
                    }
                }
            }
        }

        /// <summary>
        /// Finished means EndTime is not NULL. Lazy and ordered by start time ascending; each row
        /// is built by CreateMappingRun.
        /// </summary>
        public IEnumerable<MappingSyncHistoryRun50> GetFinishedMappingRuns()
        {
            return GetMappingRuns(new ColumnFilter[] { new IsNotNullColumnFilter(MappingRunsTable50.EndTimeColumn) });
        }
        /// <summary>
        /// Counts with the same filter as GetFinishedMappingRuns, executed immediately.
        /// </summary>
        public int GetFinishedMappingRunsCount()
        {
            return GetMappingRunsCount(new ColumnFilter[] { new IsNotNullColumnFilter(MappingRunsTable50.EndTimeColumn) });
        }

        /// <summary>
        /// Opens its own connection for a single scalar read; returns null when the run has no
        /// stored configuration.
        /// </summary>
        public Workflow GetWorkflowRunConfiguration(long runId)
        {
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                return GetWorkflowRunConfiguration(runId, dbConnection);
            }
        }

        /// <summary>
        /// Restricts the step-run subquery to one step run of one workflow run. No operation
        /// filters or property filters are applied, so every mapping operation of that step is
        /// returned, ordered by time.
        /// </summary>
        public IEnumerable<IMappingOperationResult> GetMappingOperationResults(long workflowRunId, long stepRunId)
        {
            ColumnFilter[] stepsFilter = 
                { new EqualColumnFilter(WorkflowStepRunsTable50.WorkflowRunIdColumn, workflowRunId),
                  new EqualColumnFilter(WorkflowStepRunsTable50.RunIdColumn, stepRunId) };
            ColumnFilter[] operationsFilter = EmptyArray<ColumnFilter>.Instance;
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                // With an empty property filter array this flag has no effect; it would only
                // choose between the SourceObject and TargetObject columns if property filters
                // were given.
                const bool isSourceObjectPropertyFilter = true;
                foreach (IMappingOperationResult opResult in GetWorkflowStepMappingOperationResults(stepsFilter, operationsFilter, new PropertyFilter[0], isSourceObjectPropertyFilter, dbConnection))
                {
                    yield return opResult;
                }
            }
        }

        /// <summary>
        /// The call returns lazily because the callee is an iterator: no connection is opened until
        /// the result is enumerated.
        /// </summary>
        public IEnumerable<IMappingOperationResult> GetMappingOperationResults(long mappingRunId)
        {
            ColumnFilter[] operationsFilter = new ColumnFilter[0];
            return GetOneMappingRunMappingOperationResults(mappingRunId, operationsFilter);
        }

        /// <summary>
        /// Returns one value per row matching both the operation id and the reference attribute
        /// name; the connection stays open while the caller enumerates.
        /// </summary>
        public IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(long operationId, string refAttrName)
        {
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                var selectColumns = new TableColumn[] { 
                    ReferenceOperationsTable50.SystemEntryColumn, ReferenceOperationsTable50.OperationColumn
                };

                var filter = new List<ColumnFilter>()
                    { new EqualColumnFilter(ReferenceOperationsTable50.OperationIdColumn, operationId),
                      new EqualColumnFilter(ReferenceOperationsTable50.ReferenceAttributeNameColumn, refAttrName) };
                foreach (IDataRecord record in dbConnection.Select(referenceOperationsTable.TableName, selectColumns, filter.ToArray()))
                {
                    var refValue = new RefAttributeOperationValue();
                    // The operation is stored as a byte; the referenced entry in the pre-5.1 XML
                    // layout.
                    refValue.AttributeOperation = (QcAttributeOperation)(byte)record[ReferenceOperationsTable50.OperationColumn.Name];
                    // The SystemEntry column is cast straight to string, so each matching row is
                    // expected to hold XML there rather than NULL.
                    refValue.ValueSystemEntry = XmlTools.ReadInOuterScope((string)record[ReferenceOperationsTable50.SystemEntryColumn.Name], new SystemEntry(), SystemEntryPre51XmlConverter.Convert);
                    yield return refValue;
                }
            }
        }

        /// <summary>
        /// Builds a run from a full row (GetWorkflowRuns selects every column). WorkflowId and
        /// WorkflowName are taken from the deserialized configuration XML, not from columns, so the
        /// config column must hold a string. IsScheduled and HasErrorCounters become true whenever
        /// their column is not NULL; the stored value is not read.
        /// </summary>
        private WorkflowSyncHistoryRun50 CreateWorkflowRun(IDataRecord record)
        {
            var workflow = new WorkflowSyncHistoryRun50();
            workflow.RunId = (long)record[WorkflowRunsTable50.RunIdColumn.Name];
            workflow.ServiceId = (Guid)record[WorkflowRunsTable50.ServiceIdColumn.Name];
            if (record[WorkflowRunsTable50.ServiceNameColumn.Name] != DBNull.Value)
            {
                workflow.ServiceName = (string)record[WorkflowRunsTable50.ServiceNameColumn.Name];
            }
            // Parses the whole stored workflow configuration for each row; the same object is kept
            // on the run as Workflow.
            Workflow cfg = XmlTools.CreateFromXmlString<Workflow>((string)record[WorkflowRunsTable50.WorkflowConfigColumn.Name]);
            workflow.Workflow = cfg;
            workflow.WorkflowId = cfg.Id;
            workflow.WorkflowName = cfg.Name;
            if (record[WorkflowRunsTable50.StartTimeColumn.Name] != DBNull.Value)
            {
                workflow.StartTime = (DateTime)record[WorkflowRunsTable50.StartTimeColumn.Name];
            }
            if (record[WorkflowRunsTable50.EndTimeColumn.Name] != DBNull.Value)
            {
                workflow.EndTime = (DateTime)record[WorkflowRunsTable50.EndTimeColumn.Name];
            }
            if (record[WorkflowRunsTable50.IsScheduledColumn.Name] != DBNull.Value)
            {
                workflow.IsScheduled = true;
            }
            if (record[WorkflowRunsTable50.ErrorMessageColumn.Name] != DBNull.Value)
            {
                workflow.ErrorMessage = (string)record[WorkflowRunsTable50.ErrorMessageColumn.Name];
            }
            if (record[WorkflowRunsTable50.HasErrorCountersColumn.Name] != DBNull.Value)
            {
                workflow.HasErrorCounters = true;
            }
            return workflow;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions of all kinds are logged thus we suppress such messages")]
        private WorkflowStepSyncHistoryRun50 CreateWorkflowStepRun(IDataRecord record, Workflow workflow)
        {
            var step = new WorkflowStepSyncHistoryRun50();
            step.WorkflowName = workflow.Name;
            step.WorkflowRunId = (long)record[WorkflowStepRunsTable50.WorkflowRunIdColumn.Name];
            step.StepRunId = (long)record[WorkflowStepRunsTable50.RunIdColumn.Name];
            step.ServiceId = (Guid)record[WorkflowStepRunsTable50.ServiceIdColumn.Name];
            if (record[WorkflowStepRunsTable50.ServiceNameColumn.Name] != DBNull.Value)
            {
                step.ServiceName = (string)record[WorkflowStepRunsTable50.ServiceNameColumn.Name];
            }
            // The stored step id must be a key of workflow.Steps; the lookup is made with whatever
            // the indexer of Steps provides for a missing key.
            step.StepConfig = workflow.Steps[(Guid)record[WorkflowStepRunsTable50.WorkflowStepIdColumn.Name]];
            if (record[WorkflowStepRunsTable50.RunConfigurationColumn.Name] != DBNull.Value)
            {
                step.WorkflowStepRunConfiguration = XmlTools.CreateFromXmlString<WorkflowStepRunConfigurationImpl50>((string)record[WorkflowStepRunsTable50.RunConfigurationColumn.Name]);
            }
            step.SourceConnectionName = (string)record[WorkflowStepRunsTable50.SourceConnectionNameColumn.Name];
            step.TargetConnectionName = (string)record[WorkflowStepRunsTable50.TargetConnectionNameColumn.Name];
            if (record[WorkflowStepRunsTable50.StartTimeColumn.Name] != DBNull.Value)
            {
                step.StartTime = (DateTime)record[WorkflowStepRunsTable50.StartTimeColumn.Name];
            }
            if (record[WorkflowStepRunsTable50.EndTimeColumn.Name] != DBNull.Value)
            {
                step.EndTime = (DateTime)record[WorkflowStepRunsTable50.EndTimeColumn.Name];
            }
            if (record[WorkflowStepRunsTable50.ErrorMessageColumn.Name] != DBNull.Value)
            {
                step.ErrorMessage = (string)record[WorkflowStepRunsTable50.ErrorMessageColumn.Name];
            }
            if (record[WorkflowStepRunsTable50.CountersColumn.Name] != DBNull.Value)
            {
                var countersXml = (string)record[WorkflowStepRunsTable50.CountersColumn.Name];
                // When execution storage for this step run exists, the counters XML is read
                // straight into step.Counters. Otherwise it is parsed into a separate collection
                // and copied over with test-mode counters marked as having no results.
                if (executionStorageManager.IsWorkflowStepExecutionStorageExists(step.WorkflowRunId, step.StepRunId))
                {
                    XmlTools.ReadInOuterScope(countersXml, step.Counters, (r, col) => col.ReadXml(r));
                }
                else
                {
                    var emptyCounters = XmlTools.CreateFromXmlString<QcCounterCollection>(countersXml);
                    DisableTestModeCounters(step.Counters, emptyCounters);
                }
            }
            return step;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions of all kinds are logged thus we suppress such messages")]
        private MappingSyncHistoryRun50 CreateMappingRun(IDataRecord record)
        {
            var mapping = new MappingSyncHistoryRun50();
            mapping.RunId = (long)record[MappingRunsTable50.RunIdColumn.Name];
            mapping.ServiceId = (Guid)record[MappingRunsTable50.ServiceIdColumn.Name];
            if (record[MappingRunsTable50.ServiceNameColumn.Name] != DBNull.Value)
            {
                mapping.ServiceName = (string)record[MappingRunsTable50.ServiceNameColumn.Name];
            }
            if (record[MappingRunsTable50.IsUnmappingRunColumn.Name] != DBNull.Value)
            {
                mapping.IsUnmappingRun = true;
            }
            mapping.LinkedConnectionsPairId = (Guid)record[MappingRunsTable50.LinkedConnectionsPairIdColumn.Name];
            mapping.LinkedObjectTypesPairId = (Guid)record[MappingRunsTable50.LinkedObjectTypesPairIdColumn.Name];
            mapping.Connection1Id = (Guid)record[MappingRunsTable50.Connection1IdColumn.Name];
            mapping.Connection2Id = (Guid)record[MappingRunsTable50.Connection2IdColumn.Name];
            mapping.Connection1Name = (string)record[MappingRunsTable50.Connection1NameColumn.Name];
            mapping.Connection2Name = (string)record[MappingRunsTable50.Connection2NameColumn.Name];
            mapping.ObjectType1 = (string)record[MappingRunsTable50.ObjectType1Column.Name];
            mapping.ObjectType2 = (string)record[MappingRunsTable50.ObjectType2Column.Name];
            if (record[MappingRunsTable50.StartTimeColumn.Name] != DBNull.Value)
            {
                mapping.StartTime = (DateTime)record[MappingRunsTable50.StartTimeColumn.Name];
            }
            if (record[MappingRunsTable50.EndTimeColumn.Name] != DBNull.Value)
            {
                mapping.EndTime = (DateTime)record[MappingRunsTable50.EndTimeColumn.Name];
            }
            if (record[MappingRunsTable50.IsScheduledColumn.Name] != DBNull.Value)
            {
                mapping.IsScheduled = true;
            }
            if (record[MappingRunsTable50.ErrorMessageColumn.Name] != DBNull.Value)
            {
                mapping.ErrorMessage = (string)record[MappingRunsTable50.ErrorMessageColumn.Name];
            }
            if (record[MappingRunsTable50.CountersColumn.Name] != DBNull.Value)
            {
                var countersXml = (string)record[MappingRunsTable50.CountersColumn.Name];
                // The storage check is keyed only by the mapping run id. Without storage,
                // test-mode counters are rebuilt through DisableTestModeCounters, just as for step
                // runs.
                if (executionStorageManager.IsMappingExecutionStorageExists(mapping.RunId))
                {
                    XmlTools.ReadInOuterScope(countersXml, mapping.Counters, (r, col) => col.ReadXml(r));
                }
                else
                {
                    var emptyCounters = XmlTools.CreateFromXmlString<QcCounterCollection>(countersXml);
                    DisableTestModeCounters(mapping.Counters, emptyCounters);
                }
            }
            // The run configuration is optional; when its column is NULL, MappingRunConfiguration
            // keeps the value the new object starts with.
            if (record[MappingRunsTable50.RunConfigurationColumn.Name] != DBNull.Value)
            {
                var cfgXml = (string)record[MappingRunsTable50.RunConfigurationColumn.Name];
                mapping.MappingRunConfiguration = XmlTools.CreateFromXmlString<MappingRunConfigurationImpl50>(cfgXml);
            }
            return mapping;
        }

        /// <summary>
        /// Appends every counter of sourceCollection to targetCollection in source order. For
        /// example, a test-mode counter with value 5 that is completed becomes a new QcCounterImpl
        /// with the same descriptor, value 5 and completed state, but with
        /// isCounterResultsAvailable false; any other counter is added as the same instance.
        /// </summary>
        private void DisableTestModeCounters(QcCounterCollection targetCollection, QcCounterCollection sourceCollection)
        {
            foreach (IQcCounter counter in sourceCollection)
            {
                if (QcCounterCollectionUtils.IsTestModeCounter(counter))
                {
                    // Recreate any test-mode counters to disable them
                    targetCollection.Add(new QcCounterImpl(counter.Descriptor, counter.Value, counter.IsCompleted, isCounterResultsAvailable: false));
                }
                else
                {
                    // Add any non-test-mode counters as they are
                    targetCollection.Add(counter);
                }
            }
        }

        /// <summary>
        /// The record comes from the joined query in GetOperationResults, so step-run columns (from
        /// the subquery) and operation columns are read by name from one row. Step-run and
        /// operation column names must therefore not collide. Source object, target object, request
        /// and error are optional; type and time must be present.
        /// </summary>
        private IOperationResult CreateOperationResult(IDataRecord record)
        {
            var op = new SyncHistoryOperation();
            op.Id = (long)record[OperationsTable50.IdColumn.Name];
            op.WorkflowRunId = (long)record[WorkflowStepRunsTable50.WorkflowRunIdColumn.Name];
            op.WorkflowStepRunId = (long)record[OperationsTable50.WorkflowStepRunIdColumn.Name];
            op.ServiceId = (Guid)record[WorkflowStepRunsTable50.ServiceIdColumn.Name];
            if (record[WorkflowStepRunsTable50.ServiceNameColumn.Name] != DBNull.Value)
            {
                op.ServiceName = (string)record[WorkflowStepRunsTable50.ServiceNameColumn.Name];
            }
            op.SourceConnectionId = (Guid)record[WorkflowStepRunsTable50.SourceConnectionIdColumn.Name];
            op.TargetConnectionId = (Guid)record[WorkflowStepRunsTable50.TargetConnectionIdColumn.Name];
            if (record[OperationsTable50.SourceObjectColumn.Name] != DBNull.Value)
            {
                var sourceObjectXml = (string)record[OperationsTable50.SourceObjectColumn.Name];
                // Source and target objects are parsed through the same SystemEntry converter used
                // for reference operations and mapping operations.
                op.SourceObject = XmlTools.ReadInOuterScope(sourceObjectXml, new SystemEntry(), SystemEntryPre51XmlConverter.Convert);
            }
            if (record[OperationsTable50.TargetObjectColumn.Name] != DBNull.Value)
            {
                var targetObjectXml = (string)record[OperationsTable50.TargetObjectColumn.Name];
                op.TargetObject = XmlTools.ReadInOuterScope(targetObjectXml, new SystemEntry(), SystemEntryPre51XmlConverter.Convert);
            }
            if (record[OperationsTable50.RequestColumn.Name] != DBNull.Value)
            {
                var requestXml = (string)record[OperationsTable50.RequestColumn.Name];
                op.OperationRequest = XmlTools.ReadInOuterScope(requestXml, Request50XmlConverter.Convert);
            }
            // The boxed value is unboxed as byte first, because an object holding a byte cannot be
            // unboxed directly to an enum with another underlying type; it is then converted to
            // OperationType.
            op.Type = (OperationType)(byte)record[OperationsTable50.OperationTypeColumn.Name];
            op.OperationTime = (DateTime)record[OperationsTable50.TimeColumn.Name];
            if (record[OperationsTable50.ErrorMessageColumn.Name] != DBNull.Value)
            {
                op.ErrorMessage = (string)record[OperationsTable50.ErrorMessageColumn.Name];
            }
            return op;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions of all kinds are logged thus we suppress such messages")]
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
                sourceConnectionId = (Guid)record[MappingRunsTable50.Connection1IdColumn.Name];
                targetConnectionId = (Guid)record[MappingRunsTable50.Connection2IdColumn.Name];
            }
            var op = new SyncHistoryMappingOperation(sourceConnectionId, targetConnectionId);
            op.WorkflowRunId = workflowRunId;
            op.WorkflowStepRunId = stepRunId;
            op.MappingRunId = mappingRunId;
            op.ServiceId = serviceId;
            op.ServiceName = serviceName;
            op.Id = (long)record[MappingOperationsTable50.IdColumn.Name];
            // Source and target objects are cast without a NULL check, so every mapping operation
            // row is expected to hold XML in both columns.
            var sourceObjectXml = (string)record[MappingOperationsTable50.SourceObjectColumn.Name];
            op.SourceObject = XmlTools.ReadInOuterScope(sourceObjectXml, new SystemEntry(), SystemEntryPre51XmlConverter.Convert);
            var targetObjectXml = (string)record[MappingOperationsTable50.TargetObjectColumn.Name];
            op.TargetObject = XmlTools.ReadInOuterScope(targetObjectXml, new SystemEntry(), SystemEntryPre51XmlConverter.Convert);
            // Unboxed as byte before the enum conversion, as with the operation type.
            op.MappingType = (QcMappingType)(byte)record[MappingOperationsTable50.MappingTypeColumn.Name];
            op.OperationTime = (DateTime)record[MappingOperationsTable50.TimeColumn.Name];
            return op;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exceptions of all kinds are logged thus we suppress such messages")]
        private Workflow GetWorkflowRunConfiguration(long runId, IQcDbConnection dbConnection)
        {
            var selectFilter = new EqualColumnFilter(WorkflowRunsTable50.RunIdColumn, runId);
            string cfg = dbConnection.SelectScalar<string>(workflowRunsTable.TableName, WorkflowRunsTable50.WorkflowConfigColumn, selectFilter);
            if (!string.IsNullOrEmpty(cfg))
            {
                return XmlTools.CreateFromXmlString<Workflow>(cfg);
            }
            return null;
        }

        /// <summary>
        /// Selects every column of the runs table, ordered by start time ascending.
        /// </summary>
        private IEnumerable<WorkflowSyncHistoryRun50> GetWorkflowRuns(ColumnFilter[] filter, int resultsLimit = -1)
        {
            TableColumn orderByColumn = WorkflowRunsTable50.StartTimeColumn;
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                // The limit is set on the connection before Select is called so it applies to this
                // query; -1 is what the public callers use, since they pass no limit.
                dbConnection.SelectResultsLimit = resultsLimit;
                foreach (var record in dbConnection.Select(workflowRunsTable.TableName, filter, orderByColumn, OrderBy.Asc))
                {
                    yield return CreateWorkflowRun(record);
                }
            }
        }
        /// <summary>
        /// Opens and closes its own connection; the count reflects the table at the moment of the
        /// call.
        /// </summary>
        private int GetWorkflowRunsCount(ColumnFilter[] filter)
        {
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                return dbConnection.SelectCount(workflowRunsTable.TableName, filter);
            }
        }

        /// <summary>
        /// Unlike GetWorkflowRuns, only the columns in selectMappingRunColumns are selected and no
        /// result limit is set.
        /// </summary>
        private IEnumerable<MappingSyncHistoryRun50> GetMappingRuns(ColumnFilter[] filter)
        {
            TableColumn orderByColumn = MappingRunsTable50.StartTimeColumn;
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                foreach (var record in dbConnection.Select(mappingRunsTable.TableName, selectMappingRunColumns, filter, orderByColumn, OrderBy.Asc))
                {
                    yield return CreateMappingRun(record);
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
        /// Builds SQL of the form "select * from (select &lt;cols&gt; from [steps] where
        /// &lt;filter&gt;) as workflowStepRuns inner join [operations] on workflowStepRuns.RunId =
        /// WorkflowStepRunId". The step filter becomes SQL parameters only when it has entries;
        /// otherwise the where clause is left out and the parameter array stays empty. Rows are
        /// ordered by operation time ascending.
        /// </summary>
        private IEnumerable<IOperationResult> GetOperationResults(ColumnFilter[] stepsFilter)
        {
            SqlParameter[] stepsFilterSqlParams = EmptyArray<SqlParameter>.Instance;
            var commandBuilder = new StringBuilder();
            commandBuilder.Append("select * from ");
            commandBuilder.AppendFormat("(select {0} from [{1}]{2}) as workflowStepRuns ",
                selectWorkflowStepRunColumnsForOperations.GetConcatenatedColumnsString(),
                workflowStepRunsTable.TableName,
                stepsFilter.Length > 0 ? string.Format(" where {0}", stepsFilter.BuildFilterExpression(out stepsFilterSqlParams)) : string.Empty);
            // An inner join, so step runs without operations produce no rows, and each operation
            // is paired with its step run's service and connection ids.
            commandBuilder.AppendFormat("inner join [{0}] ", operationsTable.TableName);
            commandBuilder.AppendFormat("on workflowStepRuns.{0} = {1}",
                WorkflowStepRunsTable50.RunIdColumn.Name, OperationsTable50.WorkflowStepRunIdColumn.Name);
            
            string query = commandBuilder.ToString();
            TableColumn orderByColumn = OperationsTable50.TimeColumn;
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                // The parameters belong to the subquery's where clause; no further column filters
                // are applied to the joined result.
                foreach (var record in dbConnection.GetFilteredQueryResult(query, stepsFilterSqlParams, EmptyArray<ColumnFilter>.Instance, orderByColumn, OrderBy.Asc))
                {
                    yield return CreateOperationResult(record);
                }
            }
        }

        /// <summary>
        /// Same join shape as GetOperationResults but against the mapping operations table. Step
        /// filters become subquery parameters, while operationsFilter and the property filters are
        /// passed separately to GetFilteredQueryResult for the joined rows. The connection belongs
        /// to the caller and is not disposed here.
        /// </summary>
        private IEnumerable<IMappingOperationResult> GetWorkflowStepMappingOperationResults(
            ColumnFilter[] stepsFilter, ColumnFilter[] operationsFilter, PropertyFilter[] propertyFilters, bool isSourceObjectFilter, IQcDbConnection dbConnection)
        {
            SqlParameter[] stepsFilterSqlParams = EmptyArray<SqlParameter>.Instance;
            var commandBuilder = new StringBuilder();
            commandBuilder.Append("select * from ");
            commandBuilder.AppendFormat("(select {0} from [{1}]{2}) as workflowStepRuns ",
                selectWorkflowStepRunColumnsForOperations.GetConcatenatedColumnsString(),
                workflowStepRunsTable.TableName,
                stepsFilter.Length > 0 ? string.Format(" where {0}", stepsFilter.BuildFilterExpression(out stepsFilterSqlParams)) : string.Empty);
            commandBuilder.AppendFormat("inner join [{0}] ", mappingOperationsTable.TableName);
            commandBuilder.AppendFormat("on workflowStepRuns.{0} = {1}",
                WorkflowStepRunsTable50.RunIdColumn.Name, MappingOperationsTable50.WorkflowStepRunIdColumn.Name);
            
            // Property filters become filters on the XML of either the SourceObject or the
            // TargetObject column, chosen by isSourceObjectFilter, and are added after the plain
            // operation filters.
            var allOperationsFilter = new List<ColumnFilter>(operationsFilter.Length + propertyFilters.Length);
            allOperationsFilter.AddRange(operationsFilter);
            if (propertyFilters.Length > 0)
            {
                var systemEntryFilters = isSourceObjectFilter
                                             ? propertyFilters.CreateSystemEntryColumnFilters(MappingOperationsTable50.SourceObjectColumn)
                                             : propertyFilters.CreateSystemEntryColumnFilters(MappingOperationsTable50.TargetObjectColumn);
                allOperationsFilter.AddRange(systemEntryFilters);
            }

            string query = commandBuilder.ToString();
            ColumnFilter[] filter = allOperationsFilter.ToArray();
            TableColumn orderByColumn = MappingOperationsTable50.TimeColumn;
            foreach (var record in dbConnection.GetFilteredQueryResult(query, stepsFilterSqlParams, filter, orderByColumn, OrderBy.Asc))
            {
                yield return CreateMappingOperationResult(record, true);
            }
        }

        /// <summary>
        /// Mapping-run form of GetWorkflowStepMappingOperationResults: the subquery reads the
        /// mapping runs table and joins on MappingRunId, and each row is converted with
        /// workflowStepMappingOperation set to false.
        /// </summary>
        private IEnumerable<IMappingOperationResult> GetMappingRunsMappingOperationResults(
            ColumnFilter[] mappingRunsFilter, ColumnFilter[] operationsFilter, PropertyFilter[] propertyFilters, bool isSourceObjectFilter, IQcDbConnection dbConnection)
        {
            SqlParameter[] mappingRunsFilterSqlParams = EmptyArray<SqlParameter>.Instance;
            var commandBuilder = new StringBuilder();
            commandBuilder.Append("select * from ");
            commandBuilder.AppendFormat("(select {0} from [{1}]{2}) as mappingRuns ",
                selectMappingRunColumnsForOperations.GetConcatenatedColumnsString(),
                mappingRunsTable.TableName,
                mappingRunsFilter.Length > 0 ? string.Format(" where {0}", mappingRunsFilter.BuildFilterExpression(out mappingRunsFilterSqlParams)) : string.Empty);
            commandBuilder.AppendFormat("inner join [{0}] ", mappingOperationsTable.TableName);
            commandBuilder.AppendFormat("on mappingRuns.{0} = {1}",
                MappingRunsTable50.RunIdColumn.Name, MappingOperationsTable50.MappingRunIdColumn.Name);

            // Combines plain operation filters with property filters over the chosen object
            // column, exactly as in the workflow-step variant.
            var allOperationsFilter = new List<ColumnFilter>(operationsFilter.Length + propertyFilters.Length);
            allOperationsFilter.AddRange(operationsFilter);
            if (propertyFilters.Length > 0)
            {
                var systemEntryFilters = isSourceObjectFilter
                                             ? propertyFilters.CreateSystemEntryColumnFilters(MappingOperationsTable50.SourceObjectColumn)
                                             : propertyFilters.CreateSystemEntryColumnFilters(MappingOperationsTable50.TargetObjectColumn);
                allOperationsFilter.AddRange(systemEntryFilters);
            }

            string query = commandBuilder.ToString();
            ColumnFilter[] filter = allOperationsFilter.ToArray();
            TableColumn orderByColumn = MappingOperationsTable50.TimeColumn;
            foreach (var record in dbConnection.GetFilteredQueryResult(query, mappingRunsFilterSqlParams, filter, orderByColumn, OrderBy.Asc))
            {
                yield return CreateMappingOperationResult(record, false);
            }
        }

        /// <summary>
        /// Selects the operations of a single step run of a single workflow run. The result is
        /// lazy, and the connection opens only when enumeration starts.
        /// </summary>
        public IEnumerable<IOperationResult> GetOperationResults(long workflowRunId, long stepRunId)
        {
            ColumnFilter[] filter = 
                { new EqualColumnFilter(WorkflowStepRunsTable50.WorkflowRunIdColumn, workflowRunId),
                  new EqualColumnFilter(WorkflowStepRunsTable50.RunIdColumn, stepRunId) };
            return GetOperationResults(filter);
        }

        /// <summary>
        /// Owns the connection for the whole enumeration, which is why the inner iterator receives
        /// it instead of opening its own. The mapping-run filter becomes a subquery parameter; the
        /// property filters are empty.
        /// </summary>
        private IEnumerable<IMappingOperationResult> GetOneMappingRunMappingOperationResults(long mappingRunId, ColumnFilter[] operationsFilter)
        {
            ColumnFilter[] mappingRunsFilter = { new EqualColumnFilter(MappingRunsTable50.RunIdColumn, mappingRunId) };
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                const bool isSourceObjectPropertyFilter = true;
                foreach (IMappingOperationResult opResult in GetMappingRunsMappingOperationResults(mappingRunsFilter, operationsFilter, new PropertyFilter[0], isSourceObjectPropertyFilter, dbConnection))
                {
                    yield return opResult;
                }
            }
        }
        
        /// <summary>
        /// Requires exactly two columns, otherwise InvalidOperationException. Returns true when
        /// value equals the record's first column, false when it equals the second, and throws
        /// ArgumentOutOfRangeException when it matches neither. For example, with Connection1Id and
        /// Connection2Id and a value equal to Connection2Id, the result is false; a value equal to
        /// both returns true, because the first column is checked first.
        /// </summary>
        private static bool IsFirstColumnValue<T>(T value, TableColumn[] twoColumnsArray, IDataRecord record)
        {
            if (twoColumnsArray.Length != 2)
            {
                throw new InvalidOperationException();
            }
            var comparer = EqualityComparer<T>.Default;
            if (comparer.Equals(value, (T)record[twoColumnsArray[0].Name]))
            {
                return true;
            }
            else if (comparer.Equals(value, (T)record[twoColumnsArray[1].Name]))
            {
                return false;
            }
            throw new ArgumentOutOfRangeException("value");
        }

        /// <summary>
        /// Null and strings of at most 1024 characters are returned unchanged; a 1500-character
        /// message comes back as its first 1024 characters.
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
