using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.QcProjects.BulkInsert;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModelPublic;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using NLog;

namespace Torritix.QuickConnect.SyncHistory
{
    public class SyncHistoryDbManager : ISyncHistoryDbManager
    {
        /// <summary>
        /// Zero is an unlimited command timeout. The clear operations below can run over a very
        /// large history.
        /// </summary>
        const int clearRunHistoryCommandTimeoutSec = 0;

        #region Constants

        private const int maxErrorMessageStringLength = 1024;

        #endregion

        #region Fields

        private readonly IQcDbConnectionProvider connectionProvider;
        private readonly IExecutionStorageManager executionStorageManager;

        #endregion

        #region Tables

        static readonly WorkflowRunsTable workflowRunsTable = new WorkflowRunsTable();
        static readonly WorkflowStepRunsTable workflowStepRunsTable = new WorkflowStepRunsTable(workflowRunsTable);
        static readonly MappingRunsTable mappingRunsTable = new MappingRunsTable();

        static readonly OperationsTable operationsTable = new OperationsTable(workflowStepRunsTable);
        static readonly ReferenceOperationsTable referenceOperationsTable = new ReferenceOperationsTable(operationsTable);

        static readonly MappingOperationsTable mappingOperationsTable = new MappingOperationsTable(workflowStepRunsTable, mappingRunsTable);

        #endregion

        #region Select Columns

        private static readonly TableColumn[] selectWorkflowStepRunColumns =
        {
            WorkflowStepRunsTable.WorkflowRunIdColumn,
            WorkflowStepRunsTable.RunIdColumn,
            WorkflowStepRunsTable.ServiceIdColumn,
            WorkflowStepRunsTable.ServiceNameColumn,
            WorkflowStepRunsTable.WorkflowStepIdColumn,
            WorkflowStepRunsTable.SourceConnectionNameColumn,
            WorkflowStepRunsTable.TargetConnectionNameColumn,
            WorkflowStepRunsTable.StartTimeColumn,
            WorkflowStepRunsTable.EndTimeColumn,
            WorkflowStepRunsTable.ErrorMessageColumn,
            WorkflowStepRunsTable.CountersColumn,
        };

        private static readonly TableColumn[] selectMappingRunColumns =
        {
            MappingRunsTable.RunIdColumn,
            MappingRunsTable.ServiceIdColumn,
            MappingRunsTable.ServiceNameColumn,
            MappingRunsTable.IsUnmappingRunColumn,
            MappingRunsTable.LinkedConnectionsPairIdColumn,
            MappingRunsTable.LinkedObjectTypesPairIdColumn,
            MappingRunsTable.Connection1IdColumn,
            MappingRunsTable.Connection2IdColumn,
            MappingRunsTable.Connection1NameColumn,
            MappingRunsTable.Connection2NameColumn,
            MappingRunsTable.ObjectType1Column,
            MappingRunsTable.ObjectType2Column,
            MappingRunsTable.StartTimeColumn,
            MappingRunsTable.EndTimeColumn,
            MappingRunsTable.IsScheduledColumn,
            MappingRunsTable.ErrorMessageColumn,
            MappingRunsTable.CountersColumn,
        };

        private static readonly TableColumn[] selectWorkflowStepRunColumnsForOperations =
        {
            WorkflowStepRunsTable.WorkflowRunIdColumn,
            WorkflowStepRunsTable.RunIdColumn,
            WorkflowStepRunsTable.ServiceIdColumn,
            WorkflowStepRunsTable.ServiceNameColumn,
            WorkflowStepRunsTable.SourceConnectionIdColumn,
            WorkflowStepRunsTable.TargetConnectionIdColumn,
        };

        private static readonly TableColumn[] selectMappingRunColumnsForOperations =
        {
            MappingRunsTable.RunIdColumn,
            MappingRunsTable.ServiceIdColumn,
            MappingRunsTable.ServiceNameColumn,
            MappingRunsTable.Connection1IdColumn,
            MappingRunsTable.Connection2IdColumn,
        };

        #endregion

        #region Logging

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        #endregion

        #region Constructor

        public SyncHistoryDbManager(IQcDbConnectionProvider connectionProvider,
            IExecutionStorageManager executionStorageManager)
        {
            this.connectionProvider = connectionProvider;
            this.executionStorageManager = executionStorageManager;
        }

        #endregion

        #region ISyncHistoryDbManager realization

        public long CreateWorkflowRun(IWorkflowSyncHistoryRun run, Workflow workflow)
        {
            TableRecord record = new TableRecord(workflowRunsTable.Columns);

            record.SetColumnValue(WorkflowRunsTable.ServiceIdColumn, run.ServiceId);
            record.SetColumnValue(WorkflowRunsTable.ServiceNameColumn, run.ServiceName);
            record.SetColumnValue(WorkflowRunsTable.WorkflowIdColumn, run.WorkflowId);
            record.SetColumnValue(WorkflowRunsTable.WorkflowConfigColumn, XmlTools.GetXmlRepresentation(workflow));
            record.SetColumnValue(WorkflowRunsTable.StartTimeColumn, run.StartTime);

            // Optional flags are written only when true and are left NULL otherwise. The readers
            // treat any non-NULL value as true.
            if (run.IsFinished)
            {
                record.SetColumnValue(WorkflowRunsTable.EndTimeColumn, run.EndTime);
            }
            if (run.IsScheduled)
            {
                record.SetColumnValue(WorkflowRunsTable.IsScheduledColumn, true);
            }
            // Only PartialSuccess sets the error-counters flag. An error message is stored only
            // for Failed.
            if (run.Status == RunStatus.PartialSuccess)
            {
                record.SetColumnValue(WorkflowRunsTable.HasErrorCountersColumn, true);
            }
            if (run.Status == RunStatus.Failed)
            {
                record.SetColumnValue(WorkflowRunsTable.ErrorMessageColumn, CutErrorMessage(run.ErrorMessage));
            }

            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                return dbConnection.InsertTableRecordReturnScopeIdentity<long>(workflowRunsTable.TableName, record);
            }
        }

        public long CreateWorkflowStepRun(IWorkflowStepSyncHistoryRun run)
        {
            return CreateWorkflowStepRun(run, null);
        }

        public long CreateWorkflowStepRun(IWorkflowStepSyncHistoryRun run, IWorkflowStepRunConfiguration runConfiguration)
        {
            TableRecord record = new TableRecord(workflowStepRunsTable.Columns);

            record.SetColumnValue(WorkflowStepRunsTable.WorkflowRunIdColumn, run.WorkflowRunId);
            record.SetColumnValue(WorkflowStepRunsTable.ServiceIdColumn, run.ServiceId);
            record.SetColumnValue(WorkflowStepRunsTable.ServiceNameColumn, run.ServiceName);
            record.SetColumnValue(WorkflowStepRunsTable.WorkflowStepIdColumn, run.StepConfig.Id);
            record.SetColumnValue(WorkflowStepRunsTable.LinkedConnectionsPairIdColumn, run.StepConfig.LinkedConnectionsPairId);
            record.SetColumnValue(WorkflowStepRunsTable.LinkedObjectTypesPairIdColumn, run.StepConfig.LinkedObjectTypesPairId);
            record.SetColumnValue(WorkflowStepRunsTable.SourceConnectionIdColumn, run.StepConfig.SourceConnectionId);
            record.SetColumnValue(WorkflowStepRunsTable.TargetConnectionIdColumn, run.StepConfig.TargetConnectionId);
            record.SetColumnValue(WorkflowStepRunsTable.SourceConnectionNameColumn, run.SourceConnectionName);
            record.SetColumnValue(WorkflowStepRunsTable.TargetConnectionNameColumn, run.TargetConnectionName);
            record.SetColumnValue(WorkflowStepRunsTable.SourceObjectTypeColumn, run.StepConfig.SourceObjectType);
            record.SetColumnValue(WorkflowStepRunsTable.TargetObjectTypeColumn, run.StepConfig.TargetObjectType);
            record.SetColumnValue(WorkflowStepRunsTable.StartTimeColumn, run.StartTime);
            if (run.IsFinished)
            {
                record.SetColumnValue(WorkflowStepRunsTable.EndTimeColumn, run.EndTime);
            }
            if (run.Status == RunStatus.Failed)
            {
                record.SetColumnValue(WorkflowStepRunsTable.ErrorMessageColumn, CutErrorMessage(run.ErrorMessage));
            }
            record.SetColumnValue(WorkflowStepRunsTable.CountersColumn, XmlTools.GetXmlRepresentation(run.Counters));
            if (runConfiguration != null)
            {
                // XML is always written through the concrete Impl type, so
                // GetWorkflowStepRunConfiguration can deserialize it back as that type.
                WorkflowStepRunConfigurationImpl configuration = (runConfiguration is WorkflowStepRunConfigurationImpl)
                    ? (runConfiguration as WorkflowStepRunConfigurationImpl)
                    : new WorkflowStepRunConfigurationImpl(runConfiguration);
                record.SetColumnValue(WorkflowStepRunsTable.RunConfigurationColumn, XmlTools.GetXmlRepresentation(configuration));
            }

            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                return dbConnection.InsertTableRecordReturnScopeIdentity<long>(workflowStepRunsTable.TableName, record);
            }
        }

        public long CreateMappingRun(IMappingSyncHistoryRun run)
        {
            return CreateMappingRun(run, null);
        }

        public long CreateMappingRun(IMappingSyncHistoryRun run, IMappingRunConfiguration runConfiguration)
        {
            TableRecord record = new TableRecord(mappingRunsTable.Columns);

            record.SetColumnValue(MappingRunsTable.ServiceIdColumn, run.ServiceId);
            record.SetColumnValue(MappingRunsTable.ServiceNameColumn, run.ServiceName);
            if (run.IsUnmappingRun)
            {
                record.SetColumnValue(MappingRunsTable.IsUnmappingRunColumn, true);
            }
            record.SetColumnValue(MappingRunsTable.LinkedConnectionsPairIdColumn, run.LinkedConnectionsPairId);
            record.SetColumnValue(MappingRunsTable.LinkedObjectTypesPairIdColumn, run.LinkedObjectTypesPairId);
            record.SetColumnValue(MappingRunsTable.Connection1IdColumn, run.Connection1Id);
            record.SetColumnValue(MappingRunsTable.Connection2IdColumn, run.Connection2Id);
            record.SetColumnValue(MappingRunsTable.Connection1NameColumn, run.ConnectionName(run.Connection1Id));
            record.SetColumnValue(MappingRunsTable.Connection2NameColumn, run.ConnectionName(run.Connection2Id));
            record.SetColumnValue(MappingRunsTable.ObjectType1Column, run.ObjectType(run.Connection1Id));
            record.SetColumnValue(MappingRunsTable.ObjectType2Column, run.ObjectType(run.Connection2Id));
            record.SetColumnValue(MappingRunsTable.StartTimeColumn, run.StartTime);
            if (run.IsScheduled)
            {
                record.SetColumnValue(MappingRunsTable.IsScheduledColumn, true);
            }
            if (run.IsFinished)
            {
                record.SetColumnValue(MappingRunsTable.EndTimeColumn, run.EndTime);
            }
            if (run.Status == RunStatus.Failed)
            {
                record.SetColumnValue(MappingRunsTable.ErrorMessageColumn, CutErrorMessage(run.ErrorMessage));
            }
            record.SetColumnValue(MappingRunsTable.CountersColumn, XmlTools.GetXmlRepresentation(run.Counters));
            if (runConfiguration != null)
            {
                // Written as MappingRunConfigurationImpl so GetMappingRunConfiguration can read it
                // back as that type.
                MappingRunConfigurationImpl configuration = (runConfiguration is MappingRunConfigurationImpl)
                    ? (runConfiguration as MappingRunConfigurationImpl)
                    : new MappingRunConfigurationImpl(runConfiguration);
                record.SetColumnValue(MappingRunsTable.RunConfigurationColumn, XmlTools.GetXmlRepresentation(configuration));
            }

            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                return dbConnection.InsertTableRecordReturnScopeIdentity<long>(mappingRunsTable.TableName, record);
            }
        }

        public IWorkflowSyncHistoryRun GetWorkflowRun(long runId)
        {
            EqualColumnFilter[] filters = { new EqualColumnFilter(WorkflowRunsTable.RunIdColumn, runId) };
            return GetWorkflowRuns(filters).FirstOrDefault();
        }

        /// <summary>
        /// Returns null when the workflow run or the step run is missing. The step config is
        /// resolved from the workflow snapshot stored with the run.
        /// </summary>
        public IWorkflowStepSyncHistoryRun GetWorkflowStepRun(long workflowRunId, long stepRunId)
        {
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                Workflow workflow = GetWorkflowRunConfiguration(workflowRunId, dbConnection);
                if (workflow != null)
                {
                    ColumnFilter[] filters = {
                         new EqualColumnFilter(WorkflowStepRunsTable.WorkflowRunIdColumn, workflowRunId),
                         new EqualColumnFilter(WorkflowStepRunsTable.RunIdColumn, stepRunId),
                    };
                    IEnumerable<IDataRecord> selectResult = dbConnection.Select(workflowStepRunsTable.TableName, selectWorkflowStepRunColumns, filters);
                    return selectResult
                        .Select(
                            record => CreateWorkflowStepRun(record, workflow)
                        ).FirstOrDefault();
                }
            }
            return null;
        }

        public IMappingSyncHistoryRun GetMappingRun(long runId)
        {
            EqualColumnFilter[] filters = { new EqualColumnFilter(MappingRunsTable.RunIdColumn, runId) };
            return GetMappingRuns(filters).FirstOrDefault();
        }

        public IEnumerable<IWorkflowSyncHistoryRun> GetWorkflowRuns(string workflowName)
        {
            WorkflowNameColumnFilter[] filters = { new WorkflowNameColumnFilter(WorkflowRunsTable.WorkflowConfigColumn, workflowName) };
            return GetWorkflowRuns(filters);
        }

        public IEnumerable<IWorkflowSyncHistoryRun> GetNotFinishedWorkflowRuns()
        {
            ColumnFilter[] filters =
            { 
                new IsNullColumnFilter(WorkflowRunsTable.EndTimeColumn),
            };
            return GetWorkflowRuns(filters);
        }

        /// <summary>
        /// Both filters are combined: unfinished (null endTime) and matching the workflow name.
        /// </summary>
        public IEnumerable<IWorkflowSyncHistoryRun> GetNotFinishedWorkflowRuns(string workflowName)
        {
            WorkflowNameColumnFilter workflowNameFilter = new WorkflowNameColumnFilter(WorkflowRunsTable.WorkflowConfigColumn, workflowName);
            IsNullColumnFilter workflowNameAndIsNull = new IsNullColumnFilter(WorkflowRunsTable.EndTimeColumn);
            ColumnFilter[] filters = { workflowNameAndIsNull, workflowNameFilter };
            return GetWorkflowRuns(filters);
        }

        public IEnumerable<IWorkflowSyncHistoryRun> GetFinishedWorkflowRuns()
        {
            IsNotNullColumnFilter[] filters =
            { 
                new IsNotNullColumnFilter(WorkflowRunsTable.EndTimeColumn),
            };
            return GetWorkflowRuns(filters);
        }

        /// <summary>
        /// Bound values are passed through DateTimeLimitsCorrector before being used as SQL bounds.
        /// LastN becomes the select limit, and results are ordered by start time, newest first.
        /// </summary>
        public IEnumerable<IWorkflowSyncHistoryRun> GetFinishedWorkflowRuns(string workflowName, FilterForRuns filterForRuns)
        {
            List<ColumnFilter> filterList = new List<ColumnFilter> { new WorkflowNameColumnFilter(WorkflowRunsTable.WorkflowConfigColumn, workflowName) };
            AddRunTimeFilters(filterList, filterForRuns);
            ColumnFilter[] filters = filterList.ToArray();
            int resultsLimit = filterForRuns.LastN;
            return GetWorkflowRuns(filters, resultsLimit);
        }

        /// <summary>
        /// Lazy iterator: the connection stays open until enumeration finishes or is disposed. Step
        /// runs are ordered by run id ascending, and an unknown workflow run gives an empty result.
        /// </summary>
        public IEnumerable<IWorkflowStepSyncHistoryRun> GetWorkflowStepRuns(long workflowRunId)
        {
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                Workflow workflow = GetWorkflowRunConfiguration(workflowRunId, dbConnection);
                if (workflow != null)
                {
                    EqualColumnFilter filter = new EqualColumnFilter(WorkflowStepRunsTable.WorkflowRunIdColumn, workflowRunId);
                    TableColumn orderByColumn = WorkflowStepRunsTable.RunIdColumn;
                    IEnumerable<IDataRecord> selectedRecords = dbConnection.Select(
                        workflowStepRunsTable.TableName,
                        selectWorkflowStepRunColumns,
                        filter,
                        orderByColumn,
                        OrderBy.Asc);
                    foreach (var record in selectedRecords)
                    {
                        var run = CreateWorkflowStepRun(record, workflow);
                        yield return run;
                    }
                }
            }
        }

        /// <summary>
        /// Throws, rather than returning empty, when the workflow run id has no stored config. The
        /// overload without filters yields nothing in that case.
        /// </summary>
        public IEnumerable<IWorkflowStepSyncHistoryRun> GetWorkflowStepRuns(long workflowRunId, FilterForRuns filterForRuns)
        {
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                Workflow workflow = GetWorkflowRunConfiguration(workflowRunId, dbConnection);
                if (workflow == null)
                {//wrong workflow run id
                    throw new ApplicationException("Workflow for specified run is not found!");
                }

                List<ColumnFilter> filterList = new List<ColumnFilter> { new EqualColumnFilter(WorkflowStepRunsTable.WorkflowRunIdColumn, workflowRunId) };
                // The time filters name WorkflowRunsTable columns but are applied to the step runs
                // table. This relies on both tables sharing the startTime and endTime column
                // names.
                AddRunTimeFilters(filterList, filterForRuns);
                ColumnFilter[] filters = filterList.ToArray();
                int resultsLimit = filterForRuns.LastN;
                // The returned sequence opens its own connection when it is enumerated. The
                // connection above is used only to load the workflow config.
                return GetWorkflowStepRuns(workflow, filters, resultsLimit);
            }
        }

        /// <summary>
        /// Finds the finished workflow runs that match the name and filter, then collects step runs
        /// for each one. The same filter, including LastN, is applied again per workflow run, so
        /// the total can exceed LastN.
        /// </summary>
        public IEnumerable<IWorkflowStepSyncHistoryRun> GetWorkflowStepRuns(string workflowName, FilterForRuns filterForRuns)
        {
            IEnumerable<IWorkflowSyncHistoryRun> finishedRuns = GetFinishedWorkflowRuns(workflowName, filterForRuns);
            return finishedRuns
                .Select(run => run.RunId)
                .SelectMany(workflowRunId => GetWorkflowStepRuns(workflowRunId, filterForRuns));
        }

        public IEnumerable<IMappingSyncHistoryRun> GetFinishedMappingRuns()
        {
            IsNotNullColumnFilter[] filters =
            { 
                new IsNotNullColumnFilter(MappingRunsTable.EndTimeColumn),
            };
            return GetMappingRuns(filters);
        }

        /// <summary>
        /// Finished runs matching the query filter, newest first; a null filter matches all.
        /// Names are matched as "contains", dates bound the start time.
        /// </summary>
        public IEnumerable<IWorkflowSyncHistoryRun> GetFinishedWorkflowRuns(WorkflowSyncHistoryQueryFilter filters, int resultsLimit)
        {
            List<ColumnFilter> dbFilters = new List<ColumnFilter> { new IsNotNullColumnFilter(WorkflowRunsTable.EndTimeColumn) };
            if (filters != null)
            {
                AddRunQueryFilters(dbFilters, filters.FromDate, filters.ToDate, filters.ServiceNameFilter,
                    WorkflowRunsTable.StartTimeColumn, WorkflowRunsTable.ServiceNameColumn);
                if (!string.IsNullOrEmpty(filters.WorkflowNameFilter))
                    dbFilters.Add(new WorkflowNameColumnFilter(WorkflowRunsTable.WorkflowConfigColumn, filters.WorkflowNameFilter, true));
            }
            return GetWorkflowRuns(dbFilters.ToArray(), resultsLimit);
        }

        public IEnumerable<IMappingSyncHistoryRun> GetFinishedMappingRuns(MappingSyncHistoryQueryFilter filters, int resultsLimit)
        {
            List<ColumnFilter> dbFilters = new List<ColumnFilter> { new IsNotNullColumnFilter(MappingRunsTable.EndTimeColumn) };
            if (filters != null)
            {
                AddRunQueryFilters(dbFilters, filters.FromDate, filters.ToDate, filters.ServiceNameFilter,
                    MappingRunsTable.StartTimeColumn, MappingRunsTable.ServiceNameColumn);
                if (!string.IsNullOrEmpty(filters.Connection1))
                    dbFilters.Add(new LikeContainsColumnFilter(MappingRunsTable.Connection1NameColumn, filters.Connection1));
                if (!string.IsNullOrEmpty(filters.Connection2))
                    dbFilters.Add(new LikeContainsColumnFilter(MappingRunsTable.Connection2NameColumn, filters.Connection2));
                if (!string.IsNullOrEmpty(filters.ObjectType1))
                    dbFilters.Add(new LikeContainsColumnFilter(MappingRunsTable.ObjectType1Column, filters.ObjectType1));
                if (!string.IsNullOrEmpty(filters.ObjectType2))
                    dbFilters.Add(new LikeContainsColumnFilter(MappingRunsTable.ObjectType2Column, filters.ObjectType2));
            }
            return GetMappingRuns(dbFilters.ToArray(), resultsLimit);
        }

        public int GetFinishedWorkflowRunsCount()
        {
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                return dbConnection.SelectCount(workflowRunsTable.TableName, new IsNotNullColumnFilter(WorkflowRunsTable.EndTimeColumn));
            }
        }

        public int GetFinishedMappingRunsCount()
        {
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                return dbConnection.SelectCount(mappingRunsTable.TableName, new IsNotNullColumnFilter(MappingRunsTable.EndTimeColumn));
            }
        }

        /// <summary>
        /// Adds a bound for each time limit the filter sets; unset limits do not narrow the result.
        /// Values are passed through DateTimeLimitsCorrector before being used as SQL bounds.
        /// </summary>
        private static void AddRunTimeFilters(List<ColumnFilter> filters, FilterForRuns filterForRuns)
        {
            if (filterForRuns.StartedAfter.HasValue)
                filters.Add(new GreaterOrEqualColumnFilter(WorkflowRunsTable.StartTimeColumn, DateTimeLimitsCorrector.GetCorrectedValue(filterForRuns.StartedAfter.Value)));
            if (filterForRuns.StartedBefore.HasValue)
                filters.Add(new LessOrEqualColumnFilter(WorkflowRunsTable.StartTimeColumn, DateTimeLimitsCorrector.GetCorrectedValue(filterForRuns.StartedBefore.Value)));
            if (filterForRuns.EndedAfter.HasValue)
                filters.Add(new GreaterOrEqualColumnFilter(WorkflowRunsTable.EndTimeColumn, DateTimeLimitsCorrector.GetCorrectedValue(filterForRuns.EndedAfter.Value)));
            if (filterForRuns.EndedBefore.HasValue)
                filters.Add(new LessOrEqualColumnFilter(WorkflowRunsTable.EndTimeColumn, DateTimeLimitsCorrector.GetCorrectedValue(filterForRuns.EndedBefore.Value)));
        }

        private static void AddRunQueryFilters(List<ColumnFilter> dbFilters, DateTime? fromDate, DateTime? toDate, string serviceName,
            TableColumn startTimeColumn, TableColumn serviceNameColumn)
        {
            if (fromDate.HasValue)
                dbFilters.Add(new GreaterOrEqualColumnFilter(startTimeColumn, DateTimeLimitsCorrector.GetCorrectedValue(fromDate.Value)));
            if (toDate.HasValue)
                dbFilters.Add(new LessOrEqualColumnFilter(startTimeColumn, DateTimeLimitsCorrector.GetCorrectedValue(toDate.Value)));
            if (!string.IsNullOrEmpty(serviceName))
                dbFilters.Add(new LikeContainsColumnFilter(serviceNameColumn, serviceName));
        }

        public Workflow GetWorkflowRunConfiguration(long runId)
        {
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                return GetWorkflowRunConfiguration(runId, dbConnection);
            }
        }

        /// <summary>
        /// Only stepRunId is used for the lookup. The workflowRunId argument does not narrow it.
        /// </summary>
        public IWorkflowStepRunConfiguration GetWorkflowStepRunConfiguration(long workflowRunId, long stepRunId)
        {
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                return GetWorkflowStepRunConfiguration(stepRunId, dbConnection);
            }
        }

        public IMappingRunConfiguration GetMappingRunConfiguration(long runId)
        {
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                return GetMappingRunConfiguration(runId, dbConnection);
            }
        }

        /// <summary>
        /// Ends a workflow run. When hasErrorCounters is false, the flag is cleared to NULL, so a
        /// flag set earlier is removed. The error message is also overwritten, including with null.
        /// </summary>
        public void UpdateWorkflowRun(long runId, DateTime endTime, string errorMessage, bool hasErrorCounters)
        {
            ColumnWithValue[] columnsWithValues =
            {
                new ColumnWithValue(WorkflowRunsTable.EndTimeColumn, endTime),
                new ColumnWithValue(WorkflowRunsTable.ErrorMessageColumn, CutErrorMessage(errorMessage)),
                hasErrorCounters
                    ? new ColumnWithValue(WorkflowRunsTable.HasErrorCountersColumn, (bool?)true)
                    : new ColumnWithValue(WorkflowRunsTable.HasErrorCountersColumn, null),
            };
            EqualColumnFilter filter = new EqualColumnFilter(WorkflowRunsTable.RunIdColumn, runId);

            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                dbConnection.UpdateTable(workflowRunsTable.TableName, columnsWithValues, filter);
            }
        }

        /// <summary>
        /// The update matches on the step run id alone. A configuration of another implementation
        /// type is wrapped so it serializes as WorkflowStepRunConfigurationImpl.
        /// </summary>
        public void UpdateWorkflowStepRun(long workflowRunId, long stepRunId, IWorkflowStepRunConfiguration runConfiguration)
        {
            WorkflowStepRunConfigurationImpl configuration = (runConfiguration is WorkflowStepRunConfigurationImpl)
                ? (runConfiguration as WorkflowStepRunConfigurationImpl)
                : new WorkflowStepRunConfigurationImpl(runConfiguration);

            ColumnWithValue columnWithValue = new ColumnWithValue(
                WorkflowStepRunsTable.RunConfigurationColumn, XmlTools.GetXmlRepresentation(configuration));
            EqualColumnFilter filter = new EqualColumnFilter(WorkflowStepRunsTable.RunIdColumn, stepRunId);

            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                dbConnection.UpdateTable(workflowStepRunsTable.TableName, columnWithValue, filter);
            }
        }

        public void UpdateWorkflowStepRun(long workflowRunId, long stepRunId, QcCounterCollection counters)
        {
            ColumnWithValue columnWithValue = new ColumnWithValue(
                WorkflowStepRunsTable.CountersColumn, XmlTools.GetXmlRepresentation(counters));
            EqualColumnFilter filter = new EqualColumnFilter(WorkflowStepRunsTable.RunIdColumn, stepRunId);

            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                dbConnection.UpdateTable(workflowStepRunsTable.TableName, columnWithValue, filter);
            }
        }

        public void UpdateWorkflowStepRun(long workflowRunId, long stepRunId, DateTime endTime, string errorMessage, QcCounterCollection counters)
        {
            ColumnWithValue[] columnsWithValues =
            {
                new ColumnWithValue(WorkflowStepRunsTable.EndTimeColumn, endTime),
                new ColumnWithValue(WorkflowStepRunsTable.ErrorMessageColumn, CutErrorMessage(errorMessage)),
                new ColumnWithValue(WorkflowStepRunsTable.CountersColumn, XmlTools.GetXmlRepresentation(counters)),
            };
            EqualColumnFilter filter = new EqualColumnFilter(WorkflowStepRunsTable.RunIdColumn, stepRunId);

            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                dbConnection.UpdateTable(workflowStepRunsTable.TableName, columnsWithValues, filter);
            }
        }

        public void UpdateMappingRun(long runId, IMappingRunConfiguration runConfiguration)
        {
            MappingRunConfigurationImpl configuration = (runConfiguration is MappingRunConfigurationImpl)
                ? (runConfiguration as MappingRunConfigurationImpl)
                : new MappingRunConfigurationImpl(runConfiguration);

            ColumnWithValue columnWithValue = new ColumnWithValue(
                MappingRunsTable.RunConfigurationColumn, XmlTools.GetXmlRepresentation(configuration));
            EqualColumnFilter filter = new EqualColumnFilter(MappingRunsTable.RunIdColumn, runId);

            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                dbConnection.UpdateTable(mappingRunsTable.TableName, columnWithValue, filter);
            }
        }

        public void UpdateMappingRun(long runId, QcCounterCollection counters)
        {
            ColumnWithValue columnWithValue = new ColumnWithValue(
                MappingRunsTable.CountersColumn, XmlTools.GetXmlRepresentation(counters));
            EqualColumnFilter filter = new EqualColumnFilter(MappingRunsTable.RunIdColumn, runId);

            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                dbConnection.UpdateTable(mappingRunsTable.TableName, columnWithValue, filter);
            }
        }

        public void UpdateMappingRun(long runId, DateTime endTime, string errorMessage, QcCounterCollection counters)
        {
            ColumnWithValue[] columnsWithValues =
            {
                new ColumnWithValue(MappingRunsTable.EndTimeColumn, endTime),
                new ColumnWithValue(MappingRunsTable.ErrorMessageColumn, CutErrorMessage(errorMessage)),
                new ColumnWithValue(MappingRunsTable.CountersColumn, XmlTools.GetXmlRepresentation(counters)),
            };
            EqualColumnFilter filter = new EqualColumnFilter(MappingRunsTable.RunIdColumn, runId);

            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                dbConnection.UpdateTable(mappingRunsTable.TableName, columnsWithValues, filter);
            }
        }

        /// <summary>
        /// Optional objects and the request are stored only when present. A null request is what
        /// GetOperationCreationErrors later uses to tell operation-creation errors apart.
        /// </summary>
        public long SaveOperationResult(long workflowRunId, long stepRunId, IOperationResult opResult)
        {
            return InsertOperation(workflowRunId, stepRunId, null, null, opResult.Operation, opResult, true);
        }

        /// <summary>
        /// Saves an operation result that belongs to no workflow run; both run columns stay NULL.
        /// </summary>
        public long SaveOperationResult(IOperationResult opResult)
        {
            return InsertOperation(null, null, null, null, opResult.Operation, opResult, true);
        }

        /// <summary>
        /// A nested operation is a row of the same table whose parentId points at the root
        /// operation; the cookie tells which part of the root request it came from. Its time and
        /// service are those of the root operation result.
        /// </summary>
        public long SaveNestedOperation(long workflowRunId, long stepRunId, long rootOperationId, string cookie, IOperation operation, IOperationResult rootOperationResult)
        {
            return InsertOperation(workflowRunId, stepRunId, rootOperationId, cookie, operation, rootOperationResult, false);
        }

        public long SaveNestedOperation(long rootOperationId, string cookie, IOperation operation, IOperationResult rootOperationResult)
        {
            return InsertOperation(null, null, rootOperationId, cookie, operation, rootOperationResult, false);
        }

        /// <summary>
        /// An operation counts as existing when a top-level row has the same service, connections,
        /// type and time.
        /// </summary>
        public bool IsOperationExists(IOperationResult opResult)
        {
            IOperation operation = opResult.Operation;
            ColumnFilter[] filters =
            {
                new EqualColumnFilter(OperationsTable.ServiceIdColumn, opResult.ServiceId),
                new EqualColumnFilter(OperationsTable.SourceConnectionIdColumn, operation.SourceConnectionId),
                new EqualColumnFilter(OperationsTable.TargetConnectionIdColumn, operation.TargetConnectionId),
                new EqualColumnFilter(OperationsTable.OperationTypeColumn, (byte)operation.Type),
                new EqualColumnFilter(OperationsTable.TimeColumn, opResult.OperationTime),
                new IsNullColumnFilter(OperationsTable.ParentIdColumn),
            };
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                return dbConnection.SelectCount(operationsTable.TableName, filters) != 0;
            }
        }

        /// <summary>
        /// Streams values to the server in batches of 1000, with a 3-hour timeout (3 * 60 * 60
        /// seconds). Each value becomes a row tied to operationId and refAttrName.
        /// </summary>
        public void SaveReferenceOperationValues(long operationId, string refAttrName, IEnumerable<IRefAttributeOperationValue> values)
        {
            SaveReferenceOperationValues(operationId, refAttrName, values, false);
        }

        /// <summary>
        /// Same as SaveReferenceOperationValues, for the values changed by the back-sync request.
        /// </summary>
        public void SaveBackSyncReferenceOperationValues(long operationId, string refAttrName, IEnumerable<IRefAttributeOperationValue> values)
        {
            SaveReferenceOperationValues(operationId, refAttrName, values, true);
        }

        private void SaveReferenceOperationValues(long operationId, string refAttrName, IEnumerable<IRefAttributeOperationValue> values, bool isBackSync)
        {
            Converter<IRefAttributeOperationValue, TableRecord> convertor = GetReferenceConveter(operationId, refAttrName, isBackSync);
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                using (IBulkInsert<IRefAttributeOperationValue> inserter = dbConnection.CreateBulkInserter(referenceOperationsTable, convertor))
                {
                    inserter.BatchSize = 1000;
                    inserter.BulkInsertTimeout = 3 * 60 * 60;
                    inserter.WriteToServer(new InternalAsyncIterator<IRefAttributeOperationValue>(values));
                }
            }
        }

        public long SaveMappingOperationResult(long workflowRunId, long stepRunId, IMappingOperationResult opResult)
        {
            TableRecord record = CreateMappingOperationRecord(opResult);
            record.SetColumnValue(MappingOperationsTable.WorkflowStepRunIdColumn, stepRunId);

            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                return dbConnection.InsertTableRecordReturnScopeIdentity<long>(mappingOperationsTable.TableName, record);
            }
        }

        public long SaveMappingOperationResult(long mappingRunId, IMappingOperationResult opResult)
        {
            TableRecord record = CreateMappingOperationRecord(opResult);
            record.SetColumnValue(MappingOperationsTable.MappingRunIdColumn, mappingRunId);

            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                return dbConnection.InsertTableRecordReturnScopeIdentity<long>(mappingOperationsTable.TableName, record);
            }
        }

        /// <summary>
        /// Connection1's object is stored as the source and Connection2's as the target. The ids
        /// must be keys in operation.Object.
        /// </summary>
        private TableRecord CreateMappingOperationRecord(IMappingOperationResult opResult)
        {
            IMappingOperation operation = opResult.Operation;
            TableRecord record = new TableRecord(mappingOperationsTable.Columns);
            record.SetColumnValue(MappingOperationsTable.SourceObjectColumn,
                XmlTools.GetXmlRepresentation(operation.Object[operation.Connection1Id]));
            record.SetColumnValue(MappingOperationsTable.TargetObjectColumn,
                XmlTools.GetXmlRepresentation(operation.Object[operation.Connection2Id]));
            record.SetColumnValue(MappingOperationsTable.MappingTypeColumn, (byte)operation.MappingType);
            record.SetColumnValue(MappingOperationsTable.TimeColumn, opResult.OperationTime);
            return record;
        }

        public IEnumerable<IOperationResult> GetSuccessOperationResults(long workflowRunId, long stepRunId,
            OperationPropertyFilter[] filters, int topNumber)
        {
            return GetSuccessOperationResults(workflowRunId, stepRunId, filters, topNumber, null, null, null);
        }

        /// <summary>
        /// Successful operations have no error message. timeFrom and timeUpto bound the operation
        /// time; operationIdStart continues a page, returning only older rows (smaller ids).
        /// </summary>
        public IEnumerable<IOperationResult> GetSuccessOperationResults(long workflowRunId, long stepRunId,
            OperationPropertyFilter[] filters, int topNumber, DateTime? timeFrom, DateTime? timeUpto, long? operationIdStart)
        {
            List<ColumnFilter> operationsFilter = CreateStepOperationsFilter(workflowRunId, stepRunId, operationIdStart);
            operationsFilter.Add(new IsNullColumnFilter(OperationsTable.ErrorMessageColumn));
            if (timeFrom.HasValue)
            {
                operationsFilter.Add(new GreaterOrEqualColumnFilter(OperationsTable.TimeColumn, DateTimeLimitsCorrector.GetCorrectedValue(timeFrom.Value)));
            }
            if (timeUpto.HasValue)
            {
                operationsFilter.Add(new LessOrEqualColumnFilter(OperationsTable.TimeColumn, DateTimeLimitsCorrector.GetCorrectedValue(timeUpto.Value)));
            }
            return GetOperationResults(operationsFilter, filters, topNumber);
        }

        public IEnumerable<IOperationResult> GetFailedOperationResults(long workflowRunId, long stepRunId,
            OperationPropertyFilter[] filters, int topNumber)
        {
            return GetFailedOperationResults(workflowRunId, stepRunId, filters, topNumber, null);
        }

        /// <summary>
        /// A failed operation is one that has both an error message and a request. An error
        /// without a request counts as a creation error instead.
        /// </summary>
        public IEnumerable<IOperationResult> GetFailedOperationResults(long workflowRunId, long stepRunId,
            OperationPropertyFilter[] filters, int topNumber, long? operationIdStart)
        {
            List<ColumnFilter> operationsFilter = CreateStepOperationsFilter(workflowRunId, stepRunId, operationIdStart);
            operationsFilter.Add(new IsNotNullColumnFilter(OperationsTable.ErrorMessageColumn));
            operationsFilter.Add(new IsNotNullColumnFilter(OperationsTable.RequestColumn));
            return GetOperationResults(operationsFilter, filters, topNumber);
        }

        public IEnumerable<IOperationResult> GetOperationCreationErrors(long workflowRunId, long stepRunId,
            OperationPropertyFilter[] filters, int topNumber)
        {
            return GetOperationCreationErrors(workflowRunId, stepRunId, filters, topNumber, null);
        }

        /// <summary>
        /// An error without a request marks an operation that failed before a request was built.
        /// </summary>
        public IEnumerable<IOperationResult> GetOperationCreationErrors(long workflowRunId, long stepRunId,
            OperationPropertyFilter[] filters, int topNumber, long? operationIdStart)
        {
            List<ColumnFilter> operationsFilter = CreateStepOperationsFilter(workflowRunId, stepRunId, operationIdStart);
            operationsFilter.Add(new IsNotNullColumnFilter(OperationsTable.ErrorMessageColumn));
            operationsFilter.Add(new IsNullColumnFilter(OperationsTable.RequestColumn));
            return GetOperationResults(operationsFilter, filters, topNumber);
        }

        public IEnumerable<IOperationResult> GetOperationResultsBySourceConnectionId(Guid connectionId,
            string objectType, DateTime fromDate, DateTime toDate, OperationPropertyFilter[] filters, int topNumber)
        {
            return GetOperationResults(null, connectionId, null, objectType, null, fromDate, toDate, filters, topNumber);
        }

        public IEnumerable<IOperationResult> GetOperationResultsByTargetConnectionId(Guid connectionId,
            string objectType, DateTime fromDate, DateTime toDate, OperationPropertyFilter[] filters, int topNumber)
        {
            return GetOperationResults(null, null, connectionId, null, objectType, fromDate, toDate, filters, topNumber);
        }

        /// <summary>
        /// Top-level operations of any run, or of none. Every argument left null (or an empty
        /// string) does not narrow the result.
        /// </summary>
        public IEnumerable<IOperationResult> GetOperationResults(string serviceName, Guid? sourceConnectionId, Guid? targetConnectionId,
            string sourceObjectType, string targetObjectType, DateTime? timeFrom, DateTime? timeUpto,
            OperationPropertyFilter[] filters, int topNumber)
        {
            List<ColumnFilter> operationsFilter = new List<ColumnFilter> { new IsNullColumnFilter(OperationsTable.ParentIdColumn) };
            if (!string.IsNullOrEmpty(serviceName))
                operationsFilter.Add(new EqualColumnFilter(OperationsTable.ServiceNameColumn, serviceName));
            if (sourceConnectionId.HasValue)
                operationsFilter.Add(new EqualColumnFilter(OperationsTable.SourceConnectionIdColumn, sourceConnectionId.Value));
            if (targetConnectionId.HasValue)
                operationsFilter.Add(new EqualColumnFilter(OperationsTable.TargetConnectionIdColumn, targetConnectionId.Value));
            if (!string.IsNullOrEmpty(sourceObjectType))
                operationsFilter.Add(new EqualColumnFilter(OperationsTable.SourceObjectTypeColumn, sourceObjectType));
            if (!string.IsNullOrEmpty(targetObjectType))
                operationsFilter.Add(new EqualColumnFilter(OperationsTable.TargetObjectTypeColumn, targetObjectType));
            if (timeFrom.HasValue)
                operationsFilter.Add(new GreaterOrEqualColumnFilter(OperationsTable.TimeColumn, DateTimeLimitsCorrector.GetCorrectedValue(timeFrom.Value)));
            if (timeUpto.HasValue)
                operationsFilter.Add(new LessOrEqualColumnFilter(OperationsTable.TimeColumn, DateTimeLimitsCorrector.GetCorrectedValue(timeUpto.Value)));
            return GetOperationResults(operationsFilter, filters, topNumber);
        }

        /// <summary>
        /// All top-level operations of one step run, oldest first; used to copy a run.
        /// </summary>
        public IEnumerable<IOperationResult> GetOperationResults(long workflowRunId, long stepRunId)
        {
            return GetOperationResults(CreateStepOperationsFilter(workflowRunId, stepRunId, null), EmptyArray<OperationPropertyFilter>.Instance, -1, OrderBy.Asc);
        }

        /// <summary>
        /// Top-level operations saved outside any workflow run (for example password sync).
        /// </summary>
        public IEnumerable<IOperationResult> GetNotWorkflowRunOperationResults()
        {
            return GetOperationResults(CreateNotWorkflowRunOperationsFilter(), EmptyArray<OperationPropertyFilter>.Instance, -1, OrderBy.Asc);
        }

        public int GetNotWorkflowRunOperationResultsCount()
        {
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                return dbConnection.SelectCount(operationsTable.TableName, CreateNotWorkflowRunOperationsFilter().ToArray());
            }
        }

        public IEnumerable<IOperation> GetNestedOperations(long rootOperationId, string cookie, OperationPropertyFilter[] filters, int topNumber)
        {
            List<ColumnFilter> operationsFilter = new List<ColumnFilter>
            {
                new EqualColumnFilter(OperationsTable.ParentIdColumn, rootOperationId),
                new EqualColumnFilter(OperationsTable.CookieColumn, cookie),
            };
            return GetOperationResults(operationsFilter, filters, topNumber, OrderBy.Asc).Cast<SyncHistoryOperation>();
        }

        public IEnumerable<IMappingOperationResult> GetMappingOperationResults(long workflowRunId, long stepRunId,
            PropertyFilter[] filters, Guid filteredConnectionId, int topNumber)
        {
            return GetMappingOperationResults(workflowRunId, stepRunId, filters, filteredConnectionId, topNumber, null, null, null);
        }

        /// <summary>
        /// operationCookie continues a page: only rows with a smaller id than it are returned.
        /// </summary>
        public IEnumerable<IMappingOperationResult> GetMappingOperationResults(long workflowRunId, long stepRunId,
            PropertyFilter[] filters, Guid filteredConnectionId, int topNumber, DateTime? timeFrom, DateTime? timeUpto, long? operationCookie)
        {
            EqualColumnFilter[] stepsFilter =
            {
                new EqualColumnFilter(WorkflowStepRunsTable.WorkflowRunIdColumn, workflowRunId),
                new EqualColumnFilter(WorkflowStepRunsTable.RunIdColumn, stepRunId),
            };
            List<ColumnFilter> operationsFilter = new List<ColumnFilter>();
            if (timeFrom.HasValue)
                operationsFilter.Add(new GreaterOrEqualColumnFilter(MappingOperationsTable.TimeColumn, DateTimeLimitsCorrector.GetCorrectedValue(timeFrom.Value)));
            if (timeUpto.HasValue)
                operationsFilter.Add(new LessOrEqualColumnFilter(MappingOperationsTable.TimeColumn, DateTimeLimitsCorrector.GetCorrectedValue(timeUpto.Value)));
            if (operationCookie.HasValue)
                operationsFilter.Add(new LessColumnFilter(MappingOperationsTable.IdColumn, operationCookie.Value));
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                bool isSourceObjectFilter = true;
                // With no property filters, the step row is not queried and source stays the
                // default, which does not matter because no property filter is built.
                if (filters.Length != 0)
                {
                    TableColumn[] selectColumns = {
                        WorkflowStepRunsTable.SourceConnectionIdColumn, 
                        WorkflowStepRunsTable.TargetConnectionIdColumn
                    };
                    // Decides whether the property filters apply to the source or target object
                    // column, by checking which step connection equals filteredConnectionId. If no
                    // step row is found, FirstOrDefault gives false, so the target column is used.
                    IEnumerable<bool> stepResult =
                        dbConnection.Select(workflowStepRunsTable.TableName, selectColumns, stepsFilter).
                            Select(
                            record => IsFirstColumnValue(filteredConnectionId, selectColumns, record)
                        );
                    isSourceObjectFilter = stepResult.FirstOrDefault();
                }
                IEnumerable<IMappingOperationResult> opResults =
                    GetWorkflowStepMappingOperationResults(stepsFilter, operationsFilter.ToArray(),
                        filters, isSourceObjectFilter, topNumber, dbConnection);
                foreach (var result in opResults)
                {
                    yield return result;
                }
            }
        }

        public IEnumerable<IMappingOperationResult> GetMappingOperationResults(long mappingRunId,
            PropertyFilter[] filters, Guid filteredConnectionId, int topNumber)
        {
            return GetMappingOperationResults(mappingRunId, filters, filteredConnectionId, topNumber, null);
        }

        /// <summary>
        /// The mapping results are every type except Unmapped. Unmapped rows are returned only by
        /// GetUnmappingOperationResults.
        /// </summary>
        public IEnumerable<IMappingOperationResult> GetMappingOperationResults(long mappingRunId,
            PropertyFilter[] filters, Guid filteredConnectionId, int topNumber, long? operationCookie)
        {
            List<ColumnFilter> operationsFilter = new List<ColumnFilter>
            {
                new NotEqualColumnFilter(MappingOperationsTable.MappingTypeColumn, (byte)QcMappingType.ClearMapping),
            };
            if (operationCookie.HasValue)
                operationsFilter.Add(new LessColumnFilter(MappingOperationsTable.IdColumn, operationCookie.Value));
            return GetOneMappingRunMappingOperationResults(mappingRunId, operationsFilter.ToArray(), filters, filteredConnectionId, topNumber);
        }

        public IEnumerable<IMappingOperationResult> GetUnmappingOperationResults(long mappingRunId,
            PropertyFilter[] filters, Guid filteredConnectionId, int topNumber)
        {
            return GetUnmappingOperationResults(mappingRunId, filters, filteredConnectionId, topNumber, null);
        }

        public IEnumerable<IMappingOperationResult> GetUnmappingOperationResults(long mappingRunId,
            PropertyFilter[] filters, Guid filteredConnectionId, int topNumber, long? operationCookie)
        {
            List<ColumnFilter> operationsFilter = new List<ColumnFilter>
            {
                new EqualColumnFilter(MappingOperationsTable.MappingTypeColumn, (byte)QcMappingType.ClearMapping),
            };
            if (operationCookie.HasValue)
                operationsFilter.Add(new LessColumnFilter(MappingOperationsTable.IdColumn, operationCookie.Value));
            return GetOneMappingRunMappingOperationResults(mappingRunId, operationsFilter.ToArray(), filters, filteredConnectionId, topNumber);
        }

        public IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(long operationId, string refAttrName,
            PropertyFilter[] filters, int topNumber)
        {
            return GetReferenceOperationValues(operationId, refAttrName, filters, topNumber, false);
        }

        public IEnumerable<IRefAttributeOperationValue> GetBackSyncReferenceOperationValues(long operationId, string refAttrName,
            PropertyFilter[] filters, int topNumber)
        {
            return GetReferenceOperationValues(operationId, refAttrName, filters, topNumber, true);
        }

        /// <summary>
        /// Forward values are the rows whose isBackSync flag is NULL or false; back-sync values
        /// have it set. Property filters match against the serialized SystemEntry XML.
        /// </summary>
        private IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(long operationId, string refAttrName,
            PropertyFilter[] filters, int topNumber, bool isBackSync)
        {
            TableColumn[] selectColumns =
            {
                ReferenceOperationsTable.IdColumn,
                ReferenceOperationsTable.SystemEntryColumn,
                ReferenceOperationsTable.ReplacedSystemEntryColumn,
                ReferenceOperationsTable.OperationColumn,
            };

            List<ColumnFilter> dbFilters = new List<ColumnFilter>(3 + filters.Length);
            dbFilters.Add(new EqualColumnFilter(ReferenceOperationsTable.OperationIdColumn, operationId));
            dbFilters.Add(new EqualColumnFilter(ReferenceOperationsTable.ReferenceAttributeNameColumn, refAttrName));
            dbFilters.Add(isBackSync
                ? new EqualColumnFilter(ReferenceOperationsTable.IsBackSyncColumn, true)
                : new OrColumnFilter(new ColumnFilter[] { new IsNullColumnFilter(ReferenceOperationsTable.IsBackSyncColumn), new EqualColumnFilter(ReferenceOperationsTable.IsBackSyncColumn, false) }));
            dbFilters.AddRange(ColumnFilterUtils.CreateSystemEntryColumnFilters(filters,
                ReferenceOperationsTable.SystemEntryColumn));
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                dbConnection.SelectResultsLimit = topNumber;
                IEnumerable<IDataRecord> selectedRecords = dbConnection.Select(referenceOperationsTable.TableName, selectColumns, dbFilters.ToArray());
                foreach (var record in selectedRecords)
                {
                    RefAttributeOperationValue value = new RefAttributeOperationValue();
                    value.ValueSystemEntry = XmlTools.CreateFromXmlString<SystemEntry>((string)record[ReferenceOperationsTable.SystemEntryColumn.Name]);
                    if (record[ReferenceOperationsTable.ReplacedSystemEntryColumn.Name] != DBNull.Value)
                        value.ReplacedValueSystemEntry = XmlTools.CreateFromXmlString<SystemEntry>((string)record[ReferenceOperationsTable.ReplacedSystemEntryColumn.Name]);
                    value.AttributeOperation = (QcAttributeOperation)(byte)record[ReferenceOperationsTable.OperationColumn.Name];

                    yield return value;
                }
            }
        }

        public void ClearHistory()
        {
            log.Debug("ClearHistory()");
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                dbConnection.CommandsTimeout = clearRunHistoryCommandTimeoutSec;
                // The order goes children first: reference values, then operations, then mapping
                // operations, then runs. Reordering could trip foreign keys between the tables.
                // Operation rows are removed entirely, while run rows are removed only when
                // finished.
                dbConnection.DeleteFrom(referenceOperationsTable.TableName);
                dbConnection.DeleteFrom(operationsTable.TableName);
                dbConnection.DeleteFrom(mappingOperationsTable.TableName);
                // Unfinished runs (null endTime) are kept so that a run still in progress keeps
                // its row.
                dbConnection.DeleteFrom(workflowStepRunsTable.TableName,
                    new IsNotNullColumnFilter(WorkflowStepRunsTable.EndTimeColumn));
                dbConnection.DeleteFrom(workflowRunsTable.TableName, 
                    new IsNotNullColumnFilter(WorkflowRunsTable.EndTimeColumn));
                dbConnection.DeleteFrom(mappingRunsTable.TableName, 
                    new IsNotNullColumnFilter(MappingRunsTable.EndTimeColumn));
            }
        }

        public void ClearHistory(DateTime clearStartDate)
        {
            log.Debug("ClearHistory()");
            log.Debug("ClearStartDate: {0}", clearStartDate);
            // SQL datetime only covers the SqlDateTime range. A value such as DateTime.MinValue
            // would fail at the database, so it is rejected here with an argument error instead.
            if (clearStartDate < SqlDateTime.MinValue.Value || 
                clearStartDate > SqlDateTime.MaxValue.Value)
            {
                throw new ArgumentOutOfRangeException("clearStartDate", clearStartDate, "Date is out of range!");
            }
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                // Operations are deleted by their own time, regardless of whether their run
                // finished. Runs are deleted only when they started on or before the date and have
                // finished.
                dbConnection.DeleteFrom(operationsTable.TableName, new LessOrEqualColumnFilter(OperationsTable.TimeColumn, clearStartDate));
                dbConnection.DeleteFrom(mappingOperationsTable.TableName, new LessOrEqualColumnFilter(MappingOperationsTable.TimeColumn, clearStartDate));
                // A run is deleted only when both filters hold: it started on or before the date,
                // and its endTime is set.
                ColumnFilter[] workflowStepsFilters =
                {
                    new LessOrEqualColumnFilter(WorkflowStepRunsTable.StartTimeColumn, clearStartDate),
                    new IsNotNullColumnFilter(WorkflowStepRunsTable.EndTimeColumn)
                };
                dbConnection.DeleteFrom(workflowStepRunsTable.TableName, workflowStepsFilters);
                ColumnFilter[] workflowRunsFilters =
                {
                    new LessOrEqualColumnFilter(WorkflowRunsTable.StartTimeColumn, clearStartDate),
                    new IsNotNullColumnFilter(WorkflowRunsTable.EndTimeColumn)
                };
                dbConnection.DeleteFrom(workflowRunsTable.TableName, workflowRunsFilters);
                ColumnFilter[] mappingRunsFilters =
                {
                    new LessOrEqualColumnFilter(MappingRunsTable.StartTimeColumn, clearStartDate),
                    new IsNotNullColumnFilter(MappingRunsTable.EndTimeColumn)
                };
                dbConnection.DeleteFrom(mappingRunsTable.TableName, mappingRunsFilters);
            }
        }

        public void ClearOldNotFinishedRuns(int keepDays)
        {
            log.Debug("ClearOldNotFinishedRuns({0} days)", keepDays);

            // Deletes unfinished runs (null endTime) for each service and workflow, except the
            // newest run of that pair. The newest one is also deleted once its startTime is older
            // than @keepDateTime. For example, unfinished runs 5, 7 and 9 of one workflow: 5 and 7
            // go at once, and 9 goes only when it started before the cutoff.
            Func<string, string> sourceSqlBuilder = (tableName) =>
                string.Format(
                    @"delete from {0} where runId in 
   ( select runId from {0}
      inner join 
        ( select serviceId as serviceId_last,
            workflowId as workflowId_last,
            max(runId) as runId_last from {0}
            group by serviceId, workflowId ) t1
      on endTime is NULL and serviceId = serviceId_last and workflowId = workflowId_last
      and (runId <> runId_last or startTime < @keepDateTime)
   ) 
", tableName);

            // Same rule as for workflow runs, but the "last run" group is keyed by service,
            // connections pair and object types pair instead of by workflow.
            Func<string, string> mappingSqlBuilder = (tableName) =>
                string.Format(
                    @"delete from {0} where runId in 
   ( select runId from {0}
      inner join 
        ( select serviceId as serviceId_last,
            linkedConnectionsPairId as linkedConnectionsPairId_last,
            linkedObjectTypesPairId as linkedObjectTypesPairId_last,
            max(runId) as runId_last from {0}
            group by serviceId, linkedConnectionsPairId, linkedObjectTypesPairId ) t1
      on endTime is NULL and serviceId = serviceId_last and linkedConnectionsPairId = linkedConnectionsPairId_last and linkedObjectTypesPairId = linkedObjectTypesPairId_last
      and (runId <> runId_last or startTime < @keepDateTime)
   ) 
", tableName);

            // The cutoff uses local time (DateTime.Now), so it is only consistent with startTime
            // values stored in local time. With keepDays = 7 the cutoff is now minus 7 days, and
            // unfinished runs that started earlier are removed even if they are the latest.
            KeyValuePair<string, object>[] parameters =
                {
                    new KeyValuePair<string, object>(
                        "@keepDateTime", DateTime.Now.Subtract(TimeSpan.FromDays(keepDays)))
                };

            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                // Zero means no command timeout, so a large delete may block this call for a long
                // time.
                dbConnection.CommandsTimeout = 0; // unlimited

                dbConnection.ExecuteNonQuery(
                    sourceSqlBuilder(workflowRunsTable.TableName),
                    parameters);

                dbConnection.ExecuteNonQuery(
                    mappingSqlBuilder(mappingRunsTable.TableName),
                    parameters);
            }
        }

        /// <summary>
        /// Matches on the exact workflow id and exact start time. Related step rows are not deleted
        /// here.
        /// </summary>
        public void ClearWorkflowRun(Guid workflowId, DateTime startTime)
        {
            ColumnFilter[] filters =
            {
                new EqualColumnFilter(WorkflowRunsTable.WorkflowIdColumn, workflowId),
                new EqualColumnFilter(WorkflowRunsTable.StartTimeColumn, startTime),
            };
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                dbConnection.CommandsTimeout = clearRunHistoryCommandTimeoutSec;
                dbConnection.DeleteFrom(workflowRunsTable.TableName, filters);
            }
        }

        /// <summary>
        /// The run is identified by the pair ids and the exact start time.
        /// </summary>
        public void ClearMappingRun(Guid connectionsPairId, Guid typesPairId, DateTime startTime)
        {
            ColumnFilter[] filters =
            {
                new EqualColumnFilter(MappingRunsTable.LinkedConnectionsPairIdColumn, connectionsPairId),
                new EqualColumnFilter(MappingRunsTable.LinkedObjectTypesPairIdColumn, typesPairId),
                new EqualColumnFilter(MappingRunsTable.StartTimeColumn, startTime),
            };
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                dbConnection.CommandsTimeout = clearRunHistoryCommandTimeoutSec;
                dbConnection.DeleteFrom(mappingRunsTable.TableName, filters);
            }
        }

        #endregion

        #region Helpers

        private WorkflowSyncHistoryRun CreateWorkflowRun(IDataRecord record)
        {
            WorkflowSyncHistoryRun historyRun = new WorkflowSyncHistoryRun();
            // set non-nullable columns
            historyRun.RunId = (long)record[WorkflowRunsTable.RunIdColumn.Name];
            historyRun.ServiceId = (Guid)record[WorkflowRunsTable.ServiceIdColumn.Name];            
            // parse serialized workflow config
            if (record[WorkflowRunsTable.ServiceNameColumn.Name] != DBNull.Value)
                historyRun.ServiceName = (string)record[WorkflowRunsTable.ServiceNameColumn.Name];
            // The workflow config is required here. WorkflowId and WorkflowName come from the
            // stored snapshot, not from the WorkflowId column.
            string workflowConfig = (string)record[WorkflowRunsTable.WorkflowConfigColumn.Name];
            Workflow workflow = XmlTools.CreateFromXmlString<Workflow>(workflowConfig);
            historyRun.WorkflowId = workflow.Id;
            historyRun.WorkflowName = workflow.Name;
            // set nullable columns
            if (record[WorkflowRunsTable.StartTimeColumn.Name] != DBNull.Value)
                historyRun.StartTime = (DateTime)record[WorkflowRunsTable.StartTimeColumn.Name];
            if (record[WorkflowRunsTable.EndTimeColumn.Name] != DBNull.Value)
                historyRun.EndTime = (DateTime)record[WorkflowRunsTable.EndTimeColumn.Name];
            if (record[WorkflowRunsTable.IsScheduledColumn.Name] != DBNull.Value)
                historyRun.IsScheduled = true;
            if (record[WorkflowRunsTable.ErrorMessageColumn.Name] != DBNull.Value)
                historyRun.ErrorMessage = (string)record[WorkflowRunsTable.ErrorMessageColumn.Name];
            if (record[WorkflowRunsTable.HasErrorCountersColumn.Name] != DBNull.Value)
                historyRun.HasErrorCounters = true;
            return historyRun;
        }

        private WorkflowStepSyncHistoryRun CreateWorkflowStepRun(IDataRecord record, Workflow workflow)
        {
            WorkflowStepSyncHistoryRun historyRun = new WorkflowStepSyncHistoryRun();
            // set non-nullable columns
            historyRun.WorkflowName = workflow.Name;
            historyRun.WorkflowRunId = (long)record[WorkflowStepRunsTable.WorkflowRunIdColumn.Name];
            historyRun.StepRunId = (long)record[WorkflowStepRunsTable.RunIdColumn.Name];
            historyRun.ServiceId = (Guid)record[WorkflowStepRunsTable.ServiceIdColumn.Name];
            // set nullable columns
            if (record[WorkflowStepRunsTable.ServiceNameColumn.Name] != DBNull.Value)
                historyRun.ServiceName = (string)record[WorkflowStepRunsTable.ServiceNameColumn.Name];
            Guid stepId = (Guid)record[WorkflowStepRunsTable.WorkflowStepIdColumn.Name];
            // The step must still exist in the workflow snapshot stored on the run. The indexer's
            // behaviour for a missing id decides what happens otherwise.
            historyRun.StepConfig = workflow.Steps[stepId];
            historyRun.SourceConnectionName = (string)record[WorkflowStepRunsTable.SourceConnectionNameColumn.Name];
            historyRun.TargetConnectionName = (string)record[WorkflowStepRunsTable.TargetConnectionNameColumn.Name];
            if (record[WorkflowStepRunsTable.StartTimeColumn.Name] != DBNull.Value)
                historyRun.StartTime = (DateTime)record[WorkflowStepRunsTable.StartTimeColumn.Name];
            if (record[WorkflowStepRunsTable.EndTimeColumn.Name] != DBNull.Value)
                historyRun.EndTime = (DateTime)record[WorkflowStepRunsTable.EndTimeColumn.Name];
            if (record[WorkflowStepRunsTable.ErrorMessageColumn.Name] != DBNull.Value)
                historyRun.ErrorMessage = (string)record[WorkflowStepRunsTable.ErrorMessageColumn.Name];
            if (record[WorkflowStepRunsTable.CountersColumn.Name] != DBNull.Value)
            {
                string countersString = (string)record[WorkflowStepRunsTable.CountersColumn.Name];
                // Counters are read in full only when execution storage exists for this step run.
                // Otherwise the stored XML is treated as legacy, and its test-mode counters are
                // re-added in disabled form.
                if (executionStorageManager.IsWorkflowStepExecutionStorageExists(historyRun.WorkflowRunId, historyRun.StepRunId))
                {
                    XmlTools.ReadInOuterScope(countersString, historyRun.Counters,
                        (reader, col) => col.ReadXml(reader));
                }
                else
                {
                    // in the old code for workflow step runs only actual accumulative counters were stored
                    // it's better to ignore now the obsolete counters than to store them in execution storage
                    QcCounterCollection storageCounters = XmlTools.CreateFromXmlString<QcCounterCollection>(countersString);
                    DisableTestModeCounters(historyRun.Counters, storageCounters);
                }
            }
            return historyRun;
        }

        private MappingSyncHistoryRun CreateMappingRun(IDataRecord record)
        {
            MappingSyncHistoryRun historyRun = new MappingSyncHistoryRun();
            // set non-nullable columns
            historyRun.RunId = (long)record[MappingRunsTable.RunIdColumn.Name];
            historyRun.ServiceId = (Guid)record[MappingRunsTable.ServiceIdColumn.Name];
            historyRun.LinkedConnectionsPairId = (Guid)record[MappingRunsTable.LinkedConnectionsPairIdColumn.Name];
            historyRun.LinkedObjectTypesPairId = (Guid)record[MappingRunsTable.LinkedObjectTypesPairIdColumn.Name];
            historyRun.Connection1Id = (Guid)record[MappingRunsTable.Connection1IdColumn.Name];
            historyRun.Connection2Id = (Guid)record[MappingRunsTable.Connection2IdColumn.Name];
            historyRun.Connection1Name = (string)record[MappingRunsTable.Connection1NameColumn.Name];
            historyRun.Connection2Name = (string)record[MappingRunsTable.Connection2NameColumn.Name];
            historyRun.ObjectType1 = (string)record[MappingRunsTable.ObjectType1Column.Name];
            historyRun.ObjectType2 = (string)record[MappingRunsTable.ObjectType2Column.Name];
            // set nullable columns
            if (record[MappingRunsTable.ServiceNameColumn.Name] != DBNull.Value)
                historyRun.ServiceName = (string)record[MappingRunsTable.ServiceNameColumn.Name];
            if (record[MappingRunsTable.IsUnmappingRunColumn.Name] != DBNull.Value)
                historyRun.IsUnmappingRun = true;
            if (record[MappingRunsTable.StartTimeColumn.Name] != DBNull.Value)
                historyRun.StartTime = (DateTime)record[MappingRunsTable.StartTimeColumn.Name];
            if (record[MappingRunsTable.EndTimeColumn.Name] != DBNull.Value)
                historyRun.EndTime = (DateTime)record[MappingRunsTable.EndTimeColumn.Name];
            if (record[MappingRunsTable.IsScheduledColumn.Name] != DBNull.Value)
                historyRun.IsScheduled = true;
            if (record[MappingRunsTable.ErrorMessageColumn.Name] != DBNull.Value)
                historyRun.ErrorMessage = (string)record[MappingRunsTable.ErrorMessageColumn.Name];
            if (record[MappingRunsTable.CountersColumn.Name] != DBNull.Value)
            {
                string countersString = (string)record[MappingRunsTable.CountersColumn.Name];
                // Same legacy rule as for workflow step runs, keyed by the mapping run id.
                if (executionStorageManager.IsMappingExecutionStorageExists(historyRun.RunId))
                {
                    XmlTools.ReadInOuterScope(countersString, historyRun.Counters,
                        (reader, col) => col.ReadXml(reader));
                }
                else
                {
                    // in the old code for mapping runs only actual accumulative counters were stored
                    // it's better to ignore now the obsolete counters than to store them in execution storage
                    QcCounterCollection storageCounters = XmlTools.CreateFromXmlString<QcCounterCollection>(countersString);
                    DisableTestModeCounters(historyRun.Counters, storageCounters);
                }
            }
            return historyRun;
        }

        /// <summary>
        /// Copies every counter from source to target. Test-mode counters are copied as new
        /// counters with the last flag false, and all other counters are added unchanged.
        /// </summary>
        private void DisableTestModeCounters(QcCounterCollection targetCollection, QcCounterCollection sourceCollection)
        {
            foreach (IQcCounter iQcCounter in sourceCollection)
            {
                if (QcCounterCollectionUtils.IsTestModeCounter(iQcCounter))
                {
                    targetCollection.Add(new QcCounterImpl(iQcCounter.Descriptor, iQcCounter.Value, iQcCounter.IsCompleted, false));
                }
                else
                {
                    targetCollection.Add(iQcCounter);
                }
            }
        }

        private IOperationResult CreateOperationResult(IDataRecord record)
        {
            SyncHistoryOperation operationResult = new SyncHistoryOperation();

            operationResult.Id = (long)record[OperationsTable.IdColumn.Name];
            if (record[OperationsTable.WorkflowRunIdColumn.Name] != DBNull.Value)
                operationResult.WorkflowRunId = (long)record[OperationsTable.WorkflowRunIdColumn.Name];
            if (record[OperationsTable.WorkflowStepRunIdColumn.Name] != DBNull.Value)
                operationResult.WorkflowStepRunId = (long)record[OperationsTable.WorkflowStepRunIdColumn.Name];
            if (record[OperationsTable.OriginalOperationIdColumn.Name] != DBNull.Value)
                operationResult.OriginalOperationId = (long)record[OperationsTable.OriginalOperationIdColumn.Name];
            operationResult.ServiceId = (Guid)record[OperationsTable.ServiceIdColumn.Name];
            if (record[OperationsTable.ServiceNameColumn.Name] != DBNull.Value)
                operationResult.ServiceName = (string)record[OperationsTable.ServiceNameColumn.Name];
            operationResult.SourceConnectionId = (Guid)record[OperationsTable.SourceConnectionIdColumn.Name];
            operationResult.TargetConnectionId = (Guid)record[OperationsTable.TargetConnectionIdColumn.Name];

            operationResult.SourceObject = ReadXmlColumn<SystemEntry>(record, OperationsTable.SourceObjectColumn);
            operationResult.TargetObject = ReadXmlColumn<SystemEntry>(record, OperationsTable.TargetObjectColumn);
            operationResult.OperationRequest = ReadXmlColumn<Request>(record, OperationsTable.RequestColumn);
            operationResult.BackSyncRequest = ReadXmlColumn<Request>(record, OperationsTable.BackSyncRequestColumn);
            operationResult.ResultObject = ReadXmlColumn<SystemEntry>(record, OperationsTable.ResultObjectColumn);
            operationResult.BackSyncResultObject = ReadXmlColumn<SystemEntry>(record, OperationsTable.BackSyncResultObjectColumn);

            operationResult.Type = (OperationType)(byte)record[OperationsTable.OperationTypeColumn.Name];
            operationResult.OperationTime = (DateTime)record[OperationsTable.TimeColumn.Name];
            if (record[OperationsTable.ErrorMessageColumn.Name] != DBNull.Value)
                operationResult.ErrorMessage = (string)record[OperationsTable.ErrorMessageColumn.Name];

            return operationResult;
        }

        private static T ReadXmlColumn<T>(IDataRecord record, TableColumn column) where T : class, System.Xml.Serialization.IXmlSerializable, new()
        {
            object value = record[column.Name];
            return value != DBNull.Value ? XmlTools.CreateFromXmlString<T>((string)value) : null;
        }

        /// <summary>
        /// The flag selects which run table's columns the joined record carries. Ids that do not
        /// belong to that run type stay 0, and the connection ids stay Guid.Empty if unset.
        /// </summary>
        private IMappingOperationResult CreateMappingOperationResult(IDataRecord record, bool workflowStepMappingOperation)
        {
            long workflowRunId = 0;
            long stepRunId = 0;
            long mappingRunId = 0;
            Guid serviceId = Guid.Empty;
            string serviceName = null;
            Guid connection1Id = Guid.Empty;
            Guid connection2Id = Guid.Empty;

            if (workflowStepMappingOperation)
            {
                workflowRunId = (long)record[WorkflowStepRunsTable.WorkflowRunIdColumn.Name];
                stepRunId = (long)record[WorkflowStepRunsTable.RunIdColumn.Name];
                serviceId = (Guid)record[WorkflowStepRunsTable.ServiceIdColumn.Name];
                if (record[WorkflowStepRunsTable.ServiceNameColumn.Name] != DBNull.Value)
                    serviceName = (string)record[WorkflowStepRunsTable.ServiceNameColumn.Name];
                connection1Id = (Guid)record[WorkflowStepRunsTable.SourceConnectionIdColumn.Name];
                connection2Id = (Guid)record[WorkflowStepRunsTable.TargetConnectionIdColumn.Name];
            }
            else
            {
                mappingRunId = (long)record[MappingRunsTable.RunIdColumn.Name];
                serviceId = (Guid)record[MappingRunsTable.ServiceIdColumn.Name];
                if (record[MappingRunsTable.ServiceNameColumn.Name] != DBNull.Value)
                    serviceName = (string)record[MappingRunsTable.ServiceNameColumn.Name];
                connection1Id = (Guid)record[MappingRunsTable.Connection1IdColumn.Name];
                connection2Id = (Guid)record[MappingRunsTable.Connection2IdColumn.Name];
            }

            // Source and target objects are parsed unconditionally, so these columns are expected
            // to be non-null. The insert methods always write them.
            SyncHistoryMappingOperation operationResult = new SyncHistoryMappingOperation(connection1Id, connection2Id)
            {
                WorkflowRunId = workflowRunId,
                WorkflowStepRunId = stepRunId,
                MappingRunId = mappingRunId,
                ServiceId = serviceId,
                ServiceName = serviceName,

                Id = (long)record[MappingOperationsTable.IdColumn.Name],
                SourceObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record[MappingOperationsTable.SourceObjectColumn.Name]),
                TargetObject = XmlTools.CreateFromXmlString<SystemEntry>((string)record[MappingOperationsTable.TargetObjectColumn.Name]),

                MappingType = (QcMappingType)(byte)record[MappingOperationsTable.MappingTypeColumn.Name],
                OperationTime = (DateTime)record[MappingOperationsTable.TimeColumn.Name],
            };
            return operationResult;
        }

        /// <summary>
        /// Returns null for a missing row or an empty config. Callers treat that as an unknown run.
        /// </summary>
        private Workflow GetWorkflowRunConfiguration(long runId, IQcDbConnection dbConnection)
        {
            EqualColumnFilter filter = new EqualColumnFilter(WorkflowRunsTable.RunIdColumn, runId);
            string workflowConfig = dbConnection.SelectScalar<string>(
                workflowRunsTable.TableName, WorkflowRunsTable.WorkflowConfigColumn, filter);
            if (!string.IsNullOrEmpty(workflowConfig))
            {
                return XmlTools.CreateFromXmlString<Workflow>(workflowConfig);
            }
            else return null;
        }

        private IWorkflowStepRunConfiguration GetWorkflowStepRunConfiguration(long stepRunId, IQcDbConnection dbConnection)
        {
            EqualColumnFilter filter = new EqualColumnFilter(WorkflowStepRunsTable.RunIdColumn, stepRunId);
            string runConfiguration = dbConnection.SelectScalar<string>(
                workflowStepRunsTable.TableName, WorkflowStepRunsTable.RunConfigurationColumn, filter);
            if (!string.IsNullOrEmpty(runConfiguration))
            {
                return XmlTools.CreateFromXmlString<WorkflowStepRunConfigurationImpl>(runConfiguration);
            }
            else return null;
        }

        private IMappingRunConfiguration GetMappingRunConfiguration(long runId, IQcDbConnection dbConnection)
        {
            EqualColumnFilter filter = new EqualColumnFilter(MappingRunsTable.RunIdColumn, runId);
            string runConfiguration = dbConnection.SelectScalar<string>(
                mappingRunsTable.TableName, MappingRunsTable.RunConfigurationColumn, filter);
            if (!string.IsNullOrEmpty(runConfiguration))
            {
                return XmlTools.CreateFromXmlString<MappingRunConfigurationImpl>(runConfiguration);
            }
            else return null;
        }

        /// <summary>
        /// The default of -1 is passed as SelectResultsLimit when there is no LastN. Steps are
        /// ordered by start time descending.
        /// </summary>
        private IEnumerable<IWorkflowStepSyncHistoryRun> GetWorkflowStepRuns(Workflow workflow, ColumnFilter[] filter, int resultsLimit = -1)
        {
            TableColumn orderByColumn = WorkflowRunsTable.StartTimeColumn;
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                dbConnection.SelectResultsLimit = resultsLimit;
                IEnumerable<IDataRecord> selectedRecords = dbConnection.Select(
                    workflowStepRunsTable.TableName,
                    selectWorkflowStepRunColumns,
                    filter,
                    orderByColumn,
                    OrderBy.Desc);
                foreach (var record in selectedRecords)
                {
                    var run = CreateWorkflowStepRun(record, workflow);
                    yield return run;
                }
            }
        }

        /// <summary>
        /// Selects all columns, ordered newest start first. Because the method is lazy, no
        /// connection opens until enumeration starts.
        /// </summary>
        private IEnumerable<IWorkflowSyncHistoryRun> GetWorkflowRuns(ColumnFilter[] filter, int resultsLimit = -1)
        {
            TableColumn orderByColumn = WorkflowRunsTable.StartTimeColumn;
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                dbConnection.SelectResultsLimit = resultsLimit;
                IEnumerable<IDataRecord> selectedRecords = dbConnection.Select(
                    workflowRunsTable.TableName,
                    filter,
                    orderByColumn,
                    OrderBy.Desc);
                foreach (var record in selectedRecords)
                {
                    var run = CreateWorkflowRun(record);
                    yield return run;
                }
            }
        }

        private IEnumerable<IMappingSyncHistoryRun> GetMappingRuns(ColumnFilter[] filter, int resultsLimit = -1)
        {
            TableColumn orderByColumn = MappingRunsTable.StartTimeColumn;
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                dbConnection.SelectResultsLimit = resultsLimit;
                IEnumerable<IDataRecord> selectedRecords = dbConnection.Select(
                    mappingRunsTable.TableName,
                    selectMappingRunColumns,
                    filter,
                    orderByColumn,
                    OrderBy.Desc);
                foreach (var record in selectedRecords)
                {
                    yield return CreateMappingRun(record);
                }
            }
        }

        /// <summary>
        /// Writes one row of the operations table. Run ids, parent and cookie are NULL when not
        /// given; the time, service and error come from the result the operation belongs to (for a
        /// nested operation, its root result, whose error is not copied).
        /// </summary>
        private long InsertOperation(long? workflowRunId, long? stepRunId, long? parentId, string cookie,
            IOperation operation, IOperationResult opResult, bool isRoot)
        {
            TableRecord record = new TableRecord(operationsTable.Columns);
            if (workflowRunId.HasValue)
                record.SetColumnValue(OperationsTable.WorkflowRunIdColumn, workflowRunId.Value);
            if (stepRunId.HasValue)
                record.SetColumnValue(OperationsTable.WorkflowStepRunIdColumn, stepRunId.Value);
            if (parentId.HasValue)
                record.SetColumnValue(OperationsTable.ParentIdColumn, parentId.Value);
            if (cookie != null)
                record.SetColumnValue(OperationsTable.CookieColumn, cookie);
            record.SetColumnValue(OperationsTable.SourceConnectionIdColumn, operation.SourceConnectionId);
            record.SetColumnValue(OperationsTable.TargetConnectionIdColumn, operation.TargetConnectionId);
            if (operation.SourceObject != null)
            {
                record.SetColumnValue(OperationsTable.SourceObjectTypeColumn, operation.SourceObject.ObjectType);
                record.SetColumnValue(OperationsTable.SourceObjectColumn, XmlTools.GetXmlRepresentation(operation.SourceObject));
            }
            if (operation.TargetObject != null)
            {
                record.SetColumnValue(OperationsTable.TargetObjectTypeColumn, operation.TargetObject.ObjectType);
                record.SetColumnValue(OperationsTable.TargetObjectColumn, XmlTools.GetXmlRepresentation(operation.TargetObject));
            }
            if (operation.OperationRequest != null)
                record.SetColumnValue(OperationsTable.RequestColumn, XmlTools.GetXmlRepresentation(operation.OperationRequest));
            if (operation.BackSyncRequest != null)
                record.SetColumnValue(OperationsTable.BackSyncRequestColumn, XmlTools.GetXmlRepresentation(operation.BackSyncRequest));
            record.SetColumnValue(OperationsTable.OperationTypeColumn, (byte)operation.Type);
            record.SetColumnValue(OperationsTable.TimeColumn, opResult.OperationTime);
            record.SetColumnValue(OperationsTable.ServiceIdColumn, opResult.ServiceId);
            record.SetColumnValue(OperationsTable.ServiceNameColumn, opResult.ServiceName);
            if (isRoot)
            {
                if (opResult.ResultObject != null)
                    record.SetColumnValue(OperationsTable.ResultObjectColumn, XmlTools.GetXmlRepresentation(opResult.ResultObject));
                if (opResult.BackSyncResultObject != null)
                    record.SetColumnValue(OperationsTable.BackSyncResultObjectColumn, XmlTools.GetXmlRepresentation(opResult.BackSyncResultObject));
                record.SetColumnValue(OperationsTable.ErrorMessageColumn, CutErrorMessage(opResult.ErrorMessage));
                // a rollback's result (QcRollback) names the operation it undoes through its IRollbackOperation
                long originalOperationId = opResult is SyncHistoryOperation historyOperation ? historyOperation.OriginalOperationId
                    : ((operation as IRollbackOperation)?.OriginalOperation as SyncHistoryOperation)?.Id ?? 0L;
                if (originalOperationId != 0L)
                    record.SetColumnValue(OperationsTable.OriginalOperationIdColumn, originalOperationId);
            }

            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                return dbConnection.InsertTableRecordReturnScopeIdentity<long>(operationsTable.TableName, record);
            }
        }

        /// <summary>
        /// Top-level operations of one step run; operationIdStart keeps only older (smaller) ids.
        /// </summary>
        private static List<ColumnFilter> CreateStepOperationsFilter(long workflowRunId, long stepRunId, long? operationIdStart)
        {
            List<ColumnFilter> filters = new List<ColumnFilter>
            {
                new EqualColumnFilter(OperationsTable.WorkflowRunIdColumn, workflowRunId),
                new EqualColumnFilter(OperationsTable.WorkflowStepRunIdColumn, stepRunId),
                new IsNullColumnFilter(OperationsTable.ParentIdColumn),
            };
            if (operationIdStart.HasValue)
                filters.Add(new LessColumnFilter(OperationsTable.IdColumn, operationIdStart.Value));
            return filters;
        }

        private static List<ColumnFilter> CreateNotWorkflowRunOperationsFilter()
        {
            return new List<ColumnFilter>
            {
                new IsNullColumnFilter(OperationsTable.WorkflowStepRunIdColumn),
                new IsNullColumnFilter(OperationsTable.ParentIdColumn),
            };
        }

        /// <summary>
        /// Operation and property filters are applied to the operations table; results come
        /// newest first unless an order is given, limited to topNumber (-1 is no limit).
        /// </summary>
        private IEnumerable<IOperationResult> GetOperationResults(List<ColumnFilter> operationsFilter,
            OperationPropertyFilter[] propertyFilters, int topNumber, OrderBy orderBy = OrderBy.Desc)
        {
            if (propertyFilters != null && propertyFilters.Length != 0)
            {
                operationsFilter.AddRange(ColumnFilterUtils.CreateOperationColumnFilters(propertyFilters,
                    OperationsTable.SourceObjectColumn, OperationsTable.TargetObjectColumn,
                    OperationsTable.RequestColumn, OperationsTable.BackSyncRequestColumn));
            }
            ColumnFilter[] filters = operationsFilter.ToArray();

            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                dbConnection.SelectResultsLimit = topNumber;
                IEnumerable<IDataRecord> selectedRecords =
                    dbConnection.Select(operationsTable.TableName, filters, OperationsTable.TimeColumn, orderBy);
                foreach (var record in selectedRecords)
                {
                    yield return CreateOperationResult(record);
                }
            }
        }

        /// <summary>
        /// Uses the caller's connection, so the caller must keep it open until enumeration ends.
        /// SelectResultsLimit is set on that shared connection.
        /// </summary>
        private IEnumerable<IMappingOperationResult> GetWorkflowStepMappingOperationResults(ColumnFilter[] stepsFilter,
			ColumnFilter[] operationsFilter, PropertyFilter[] propertyFilters, bool isSourceObjectFilter, int topNumber, IQcDbConnection dbConnection)
        {
            SqlParameter[] dbParameters = EmptyArray<SqlParameter>.Instance;
            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.Append("select * from ");
            queryBuilder.AppendFormat("(select {0} from [{1}]{2}) as workflowStepRuns ",
                TableColumnUtils.GetConcatenatedColumnsString(selectWorkflowStepRunColumnsForOperations),
                workflowStepRunsTable.TableName,
                (stepsFilter.Length != 0) ? string.Format(" where {0}", ColumnFilterUtils.BuildFilterExpression(stepsFilter, out dbParameters)) : string.Empty);
            queryBuilder.AppendFormat("inner join [{0}] ", mappingOperationsTable.TableName);
            queryBuilder.AppendFormat("on workflowStepRuns.{0} = {1}",
                WorkflowStepRunsTable.RunIdColumn.Name,
                MappingOperationsTable.WorkflowStepRunIdColumn.Name);

            List<ColumnFilter> operationsFilters = new List<ColumnFilter>(operationsFilter.Length + propertyFilters.Length);
            operationsFilters.AddRange(operationsFilter);
            if (propertyFilters.Length != 0)
            {
                IEnumerable<ColumnFilter> psFilters = isSourceObjectFilter
                    ? ColumnFilterUtils.CreateSystemEntryColumnFilters(propertyFilters, MappingOperationsTable.SourceObjectColumn)
                    : ColumnFilterUtils.CreateSystemEntryColumnFilters(propertyFilters, MappingOperationsTable.TargetObjectColumn);
                operationsFilters.AddRange(psFilters);
            }

            string sqlText = queryBuilder.ToString();
            ColumnFilter[] dbFilters = operationsFilters.ToArray();
            TableColumn orderByColumn = MappingOperationsTable.TimeColumn;
            dbConnection.SelectResultsLimit = topNumber;

            IEnumerable<IDataRecord> selectedRecords =
                dbConnection.GetFilteredQueryResult(sqlText, dbParameters, dbFilters, orderByColumn, OrderBy.Desc);
            foreach (var record in selectedRecords)
            {
                yield return CreateMappingOperationResult(record, true);
            }
        }

        /// <summary>
        /// Same shape as the workflow step mapping query, but it joins mapping runs on
        /// MappingRunIdColumn, and its records come without workflow or step ids.
        /// </summary>
        private IEnumerable<IMappingOperationResult> GetMappingRunsMappingOperationResults(
            ColumnFilter[] mappingRunsFilter, ColumnFilter[] operationsFilter, PropertyFilter[] propertyFilters,
            bool isSourceObjectFilter, int topNumber, IQcDbConnection dbConnection)
        {
            SqlParameter[] dbParameters = EmptyArray<SqlParameter>.Instance;
            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.Append("select * from ");
            queryBuilder.AppendFormat("(select {0} from [{1}]{2}) as mappingRuns ",
                TableColumnUtils.GetConcatenatedColumnsString(selectMappingRunColumnsForOperations),
                mappingRunsTable.TableName,
                (mappingRunsFilter.Length != 0) ? string.Format(" where {0}", ColumnFilterUtils.BuildFilterExpression(mappingRunsFilter, out dbParameters)) : string.Empty);
            queryBuilder.AppendFormat("inner join [{0}] ", mappingOperationsTable.TableName);
            queryBuilder.AppendFormat("on mappingRuns.{0} = {1}",
                MappingRunsTable.RunIdColumn.Name,
                MappingOperationsTable.MappingRunIdColumn.Name);

            List<ColumnFilter> operationsFilters = new List<ColumnFilter>(operationsFilter.Length + propertyFilters.Length);
            operationsFilters.AddRange(operationsFilter);
            if (propertyFilters.Length != 0)
            {
                IEnumerable<ColumnFilter> psFilters = isSourceObjectFilter
                    ? ColumnFilterUtils.CreateSystemEntryColumnFilters(propertyFilters, MappingOperationsTable.SourceObjectColumn)
                    : ColumnFilterUtils.CreateSystemEntryColumnFilters(propertyFilters, MappingOperationsTable.TargetObjectColumn);
                operationsFilters.AddRange(psFilters);
            }

            string sqlText = queryBuilder.ToString();
            ColumnFilter[] dbFilters = operationsFilters.ToArray();
            TableColumn orderByColumn = MappingOperationsTable.TimeColumn;
            dbConnection.SelectResultsLimit = topNumber;

            IEnumerable<IDataRecord> selectedRecords =
                dbConnection.GetFilteredQueryResult(sqlText, dbParameters, dbFilters, orderByColumn, OrderBy.Desc);
            foreach (var record in selectedRecords)
            {
                yield return CreateMappingOperationResult(record, false);
            }
        }

        private IEnumerable<IMappingOperationResult> GetOneMappingRunMappingOperationResults(long mappingRunId,
            ColumnFilter[] operationsFilter, PropertyFilter[] propertyFilters, Guid filteredConnectionId, int topNumber)
        {
            EqualColumnFilter[] mappingRunsFilter = { new EqualColumnFilter(MappingRunsTable.RunIdColumn, mappingRunId) };
            using (IQcDbConnection dbConnection = connectionProvider.CreateDbConnection())
            {
                bool isSourceObjectFilter = true;
                // The same source/target choice as for workflow step mapping operations, but using
                // the mapping run's Connection1Id and Connection2Id.
                if (propertyFilters.Length != 0)
                {
                    TableColumn[] selectColumns = {
                        MappingRunsTable.Connection1IdColumn, 
                        MappingRunsTable.Connection2IdColumn
                    };
                    IEnumerable<bool> mrResult = 
                        dbConnection.Select(mappingRunsTable.TableName, selectColumns, mappingRunsFilter).
                            Select(
                            record => IsFirstColumnValue(filteredConnectionId, selectColumns, record)
                        );
                    isSourceObjectFilter = mrResult.FirstOrDefault();
                }
                IEnumerable<IMappingOperationResult> opResults =
                    GetMappingRunsMappingOperationResults(mappingRunsFilter, operationsFilter,
                        propertyFilters, isSourceObjectFilter, topNumber, dbConnection);
                foreach (var result in opResults)
                {
                    yield return result;
                }
            }
        }

        /// <summary>
        /// Returns true if value matches the first column and false if it matches the second. It
        /// throws if the value matches neither, so a filteredConnectionId that belongs to neither
        /// connection fails the query. It is a precondition that exactly two columns are passed.
        /// </summary>
        private static bool IsFirstColumnValue<T>(T value, TableColumn[] twoColumnsArray, IDataRecord record)
        {
            if (twoColumnsArray.Length != 2)
            {
                throw new InvalidOperationException();
            }
            var comparer = EqualityComparer<T>.Default;
            // The cast assumes the column holds a T. A DBNull or a different type makes the cast
            // throw.
            if (comparer.Equals(value, (T)record[twoColumnsArray[0].Name]))
            {
                return true;
            }
            else if (comparer.Equals(value, (T)record[twoColumnsArray[1].Name]))
            {
                return false;
            }
            else throw new ArgumentOutOfRangeException("value");
        }

        /// <summary>
        /// Trims messages to at most 1024 characters. For example, a 1500-character message keeps
        /// its first 1024. Null and shorter messages pass through unchanged.
        /// </summary>
        private string CutErrorMessage(string errorMessage)
        {
            if ((errorMessage != null) && (errorMessage.Length > maxErrorMessageStringLength))
            {
                return errorMessage.Substring(0, maxErrorMessageStringLength);
            }
            return errorMessage;
        }

        private static Converter<IRefAttributeOperationValue, TableRecord> GetReferenceConveter(long rootOperationId, string refAttrName, bool isBackSync)
        {
            Converter<IRefAttributeOperationValue, TableRecord> convertor = (IRefAttributeOperationValue refValue) =>
            {
                TableRecord record = new TableRecord(referenceOperationsTable.Columns);
                record.SetColumnValue(ReferenceOperationsTable.OperationIdColumn, rootOperationId);
                record.SetColumnValue(ReferenceOperationsTable.IsBackSyncColumn, isBackSync);
                record.SetColumnValue(ReferenceOperationsTable.ReferenceAttributeNameColumn, refAttrName);
                record.SetColumnValue(ReferenceOperationsTable.OperationColumn, (byte)refValue.AttributeOperation);
                record.SetColumnValue(ReferenceOperationsTable.SystemEntryColumn, XmlTools.GetXmlRepresentation(refValue.ValueSystemEntry));
                if (refValue.ReplacedValueSystemEntry != null)
                    record.SetColumnValue(ReferenceOperationsTable.ReplacedSystemEntryColumn, XmlTools.GetXmlRepresentation(refValue.ReplacedValueSystemEntry));
                return record;
            };
            return convertor;
        }

        #endregion
    }

}
