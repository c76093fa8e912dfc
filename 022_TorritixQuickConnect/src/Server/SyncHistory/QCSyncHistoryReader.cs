/*
 * Reads stored sync history through an injected database manager and reshapes it into public run,
 * counter and operation records. Most run and step-run reads are passed straight through to that
 * manager. The counter methods load step runs and flatten each step's counters into
 * QCSyncHistoryStepCounter rows via GetConvertedCounters, which names each counter from its type,
 * the step's type and whether the counter's connection is the step's source or target. A converted
 * counter can then be handed back to GetSyncHistoryWorkflowStepCounterOperations, which reloads
 * its step run by RunId and StepRunId, turns the optional operation filter into property filters
 * and a row limit, and picks the database query by counter type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ServerCommon.Exceptions;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModelPublic;
using Torritix.QuickConnect.SyncHistory;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using NLog;

namespace Torritix.QuickConnect.Server.SyncHistory
{
    public class QCSyncHistoryReader : IQCSyncHistoryReader
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The only data source used by this class; it is stored as given and every read below goes
        /// through it.
        /// </summary>
        private readonly ISyncHistoryDbManager dbManager;

        public QCSyncHistoryReader(ISyncHistoryDbManager dbManager)
        {
            this.dbManager = dbManager;
        }

        /// <summary>
        /// The run id is passed to the manager unchanged, and whatever it returns is handed back
        /// without checks or conversion.
        /// </summary>
        public IWorkflowSyncHistoryRun GetWorkflowSyncHistoryRun(long runId)
        {
                var ret = dbManager.GetWorkflowRun(runId);                
                return ret;
        }
        
        public IEnumerable<IWorkflowSyncHistoryRun> GetFinishedSyncHistoryWorkflowRuns(string workflowName, FilterForRuns filter)
        {
            return dbManager.GetFinishedWorkflowRuns(workflowName, filter);
        }
 
        /// <summary>
        /// Returns the step runs of one workflow run; the overload below selects step runs by
        /// workflow name and filter instead.
        /// </summary>
        public IEnumerable<IWorkflowStepSyncHistoryRun> GetSyncHistoryWorkflowStepsRuns(long workflowRunId)
        {
            return dbManager.GetWorkflowStepRuns(workflowRunId);
        }

        public IEnumerable<IWorkflowStepSyncHistoryRun> GetSyncHistoryWorkflowsStepsRuns(string workflowName, FilterForRuns filter)
        {
            return dbManager.GetWorkflowStepRuns(workflowName, filter);
        }

        /// <summary>
        /// The manager is queried at call time, but SelectMany is lazy, so counters are converted
        /// only while the caller enumerates. An exception from GetCounterInfo therefore surfaces
        /// during enumeration, not here. Rows come out grouped by step run, in the order the
        /// manager returns the step runs.
        /// </summary>
        public IEnumerable<QCSyncHistoryStepCounter> GetSyncHistoryWorkflowStepsCounters(long workflowRunId)
        {
            var stepsRun = dbManager.GetWorkflowStepRuns(workflowRunId);

            return stepsRun.SelectMany(stepRun => GetConvertedCounters(stepRun));
        }

        /// <summary>
        /// Same flattening as the run-id overload, but over step runs chosen by workflow name and
        /// filter, so rows from several workflow runs can be mixed; each row keeps its own RunId.
        /// </summary>
        public IEnumerable<QCSyncHistoryStepCounter> GetSyncHistoryWorkflowsStepsCounters(string workflowName,
            FilterForRuns filter)
        {
            IEnumerable<IWorkflowStepSyncHistoryRun> stepsRuns = dbManager.GetWorkflowStepRuns(workflowName, filter);

            return stepsRuns.SelectMany(stepRun => GetConvertedCounters(stepRun));
        }

        /// <summary>
        /// Because this is an iterator (yield return), nothing in the body runs until the caller
        /// starts enumerating. The null check on counter and the step-run-not-found exception are
        /// thrown on the first MoveNext, not when the method is called.
        /// </summary>
        public IEnumerable<QCSyncHistoryOperation> GetSyncHistoryWorkflowStepCounterOperations(
            QCSyncHistoryStepCounter counter, FilterForOperations filter)
        {
            if (counter == null)
            {
                throw new ArgumentNullException("counter");
            }

            // RunId and StepRunId are the ids GetConvertedCounters copied from the step run, so a
            // counter returned by either counter method can be passed here directly.
            long workflowRunId = counter.RunId;
            long stepRunId = counter.StepRunId;
            IWorkflowStepSyncHistoryRun stepRun = dbManager.GetWorkflowStepRun(workflowRunId, stepRunId);
            if (stepRun == null)
            {
                throw new QcServiceException("Step run is not found!");
            }

            int topNumber;
            // With a null filter, topNumber comes back as -1 and the property-filter array is
            // empty; both are handed to the manager as they are.
            OperationPropertyFilter[] propertyFilters = GetOperationPropertyFilters(filter, out topNumber);          

            // Only these three counter types have an operation query. Any other type, such as
            // ImportedObjects, matches no case, so the sequence is simply empty and no exception
            // is thrown. These are also the only types for which IsCounterResultsAvailable can be
            // true.
            switch (counter.CounterType)
            {
                case QcCounterType.OperationCreationErrors:
                    foreach (
                        SyncHistoryOperation operationResult in dbManager.GetOperationCreationErrors(workflowRunId, stepRunId,
                            propertyFilters, topNumber))
                    {                       
                        // Every yielded operation is stamped with the same counter's name and type
                        // and the same step run's details.
                        yield return GetConvertedOperation(operationResult, stepRun, counter);
                    }
                    break;
                case QcCounterType.SuccessOperations:

                    foreach (
                        SyncHistoryOperation operationResult in dbManager.GetSuccessOperationResults(workflowRunId, stepRunId,
                            propertyFilters, topNumber))
                    {
                        yield return GetConvertedOperation(operationResult, stepRun, counter);
                    }

                    break;
                case QcCounterType.FailedOperations:
                    foreach (
                        SyncHistoryOperation operationResult in  dbManager.GetFailedOperationResults(workflowRunId, stepRunId,
                            propertyFilters, topNumber))
                    {                        
                        yield return GetConvertedOperation(operationResult, stepRun, counter);
                    }

                    break;
            }
        }

        public IEnumerable<IWorkflowSyncHistoryRun> GetNotFinishedSyncHistoryWorkflowRuns(string workflowName)
        {
            return dbManager.GetNotFinishedWorkflowRuns(workflowName);
        }

        /// <summary>
        /// Takes the first run the manager returns, so which run counts as the last depends
        /// entirely on the manager's ordering; the result is null when it returns no runs.
        /// </summary>
        public IWorkflowSyncHistoryRun GetLastSyncHistoryWorkflowRun(string workflowName)
        {
            return dbManager.GetWorkflowRuns(workflowName).FirstOrDefault();
        }

        /// <summary>
        /// Builds one row per counter of a single step run. Each row copies the step run's start
        /// and end times, ids, name, order and sync type next to the counter's own value, and gets
        /// its name and connection from GetCounterInfo.
        /// </summary>
        private static IList<QCSyncHistoryStepCounter> GetConvertedCounters(
            IWorkflowStepSyncHistoryRun stepRun)
        {
            if (stepRun == null)
            {
                throw new ArgumentNullException("stepRun");
            }

            IList<QCSyncHistoryStepCounter> ret = new List<QCSyncHistoryStepCounter>();

            // The foreach casts each element to QcCounterImpl, so if Counters holds another
            // implementation the loop throws InvalidCastException.
            foreach (QcCounterImpl counter in stepRun.Counters)
            {
                // the two sums of other counters that a step also keeps have no public name
                if (counter.Descriptor.CounterType == QcCounterType.NotFilteredObjects || counter.Descriptor.CounterType == QcCounterType.NotMappedAndAmbiguityObjects) continue;
                var convCounter = new QCSyncHistoryStepCounter();

                string counterName;
                string connName;

                // GetCounterInfo throws for counter types it has no case for and for object
                // counters whose connection is neither side of the step. One such counter aborts
                // the whole conversion, including rows for other steps in the same enumeration.
                GetCounterInfo(counter, stepRun, out counterName, out connName);

                convCounter.Name = counterName;
                convCounter.ConnectionName = connName;
                convCounter.CounterType = counter.Descriptor.CounterType;
                convCounter.Value = counter.Value;

                convCounter.StartTime = stepRun.StartTime;
                convCounter.EndTime = stepRun.EndTime;

                convCounter.StepRunId = stepRun.StepRunId;
                // StepName here comes from RunName, while GetConvertedOperation fills its StepName
                // from StepConfig.Name, so the two records can carry different step names.
                convCounter.StepName = stepRun.RunName;
                convCounter.StepNumber = stepRun.StepConfig.OrderInWorkflow;
                convCounter.StepType = stepRun.StepConfig.StepSyncSettings.Type;

                convCounter.RunId = stepRun.WorkflowRunId;
                // True only when all three hold: the value is above zero, the type is one of the
                // three with an operation query, and the stored flag is set. For example,
                // FailedOperations with Value 0 gives false even if the stored flag is true, and
                // ImportedObjects with Value 12 gives false because there is no query for it.
                convCounter.IsCounterResultsAvailable = counter.Value > 0 && (
                    counter.Descriptor.CounterType == QcCounterType.SuccessOperations ||
                    counter.Descriptor.CounterType == QcCounterType.FailedOperations ||
                    counter.Descriptor.CounterType == QcCounterType.OperationCreationErrors)
                    ? counter.IsCounterResultsAvailable
                    : false;

                convCounter.WorkflowName = stepRun.WorkflowName;

                ret.Add(convCounter);
            }

            return ret;
        }

        /// <summary>
        /// Resolves the public counter name and the connection name for one counter. Object
        /// counters are matched by their connection id, compared with the step's source id first
        /// and then its target id, and take that side's name and connection. Operation counters
        /// always report the target connection and are named by the step's sync type.
        /// </summary>
        private static void GetCounterInfo(QcCounterImpl qcCounter, IWorkflowStepSyncHistoryRun stepRun,
            out string counterName, out string connName)
        {
            var name = string.Empty;
            CounterDescriptor counter = qcCounter.Descriptor;

            var connectionName = string.Empty;

            // connId is set only from an ObjectsCounterDescriptor. The object-counter cases below
            // need it to equal one of the step's connection ids; otherwise name stays empty and
            // the check after the switch throws.
            Guid connId = Guid.Empty;
            SyncSettingsType stepType = stepRun.StepConfig.StepSyncSettings.Type;

            var bydesc = counter as ObjectsCounterDescriptor;
            if (bydesc != null)
            {
                connId = bydesc.ConnectionId;
            }

            switch (counter.CounterType)
            {
                case QcCounterType.ImportedObjects:
                    // Source is tested before target, so if a step used the same connection id on
                    // both sides, the source-side name and connection would win.
                    if (stepRun.StepConfig.SourceConnectionId == connId)
                    {
                        name = QCCounterNames.ProcessedSrcObj;
                        connectionName = stepRun.SourceConnectionName;
                    }
                    else if (stepRun.StepConfig.TargetConnectionId == connId)
                    {
                        name = QCCounterNames.ProccessedTgtObj;
                        connectionName = stepRun.TargetConnectionName;
                    }
                    break;
                case QcCounterType.FilteredObjects:
                    if (stepRun.StepConfig.SourceConnectionId == connId)
                    {
                        name = QCCounterNames.SrcObjOutOfScope;
                        connectionName = stepRun.SourceConnectionName;
                    }
                    else if (stepRun.StepConfig.TargetConnectionId == connId)
                    {
                        name = QCCounterNames.TgtObjOutOfScope;
                        connectionName = stepRun.TargetConnectionName;
                    }
                    break;
                case QcCounterType.AlreadyMappedObjects:
                    if (stepRun.StepConfig.SourceConnectionId == connId)
                    {
                        name = QCCounterNames.MappedSrcObj;
                        connectionName = stepRun.SourceConnectionName;
                    }
                    else if (stepRun.StepConfig.TargetConnectionId == connId)
                    {
                        name = QCCounterNames.MappedTgtObj;
                        connectionName = stepRun.TargetConnectionName;
                    }

                    break;
                case QcCounterType.NotMappedObjects:
                    if (stepRun.StepConfig.SourceConnectionId == connId)
                    {
                        name = QCCounterNames.NotMappedSrcObj;
                        connectionName = stepRun.SourceConnectionName;
                    }
                    else if (stepRun.StepConfig.TargetConnectionId == connId)
                    {
                        name = QCCounterNames.NotMappedTgtObj;
                        connectionName = stepRun.TargetConnectionName;
                    }
                    break;
                case QcCounterType.ObjectsToMap:
                    if (stepRun.StepConfig.SourceConnectionId == connId)
                    {
                        name = QCCounterNames.SrcObjToMap;
                        connectionName = stepRun.SourceConnectionName;
                    }
                    else if (stepRun.StepConfig.TargetConnectionId == connId)
                    {
                        name = QCCounterNames.TgtObjToMap;
                        connectionName = stepRun.TargetConnectionName;
                    }
                    break;
                case QcCounterType.AmbiguityObjects:
                    if (stepRun.StepConfig.SourceConnectionId == connId)
                    {
                        name = QCCounterNames.SrcAmbiguities;
                        connectionName = stepRun.SourceConnectionName;
                    }
                    else if (stepRun.StepConfig.TargetConnectionId == connId)
                    {
                        name = QCCounterNames.TgtAmbiguities;
                        connectionName = stepRun.TargetConnectionName;
                    }
                    break;
                case QcCounterType.ObjectsToUnmap:
                    if (stepRun.StepConfig.SourceConnectionId == connId)
                    {
                        name = QCCounterNames.SrcObjToUnmap;
                        connectionName = stepRun.SourceConnectionName;
                    }
                    else if (stepRun.StepConfig.TargetConnectionId == connId)
                    {
                        name = QCCounterNames.TgtObjToUnmap;
                        connectionName = stepRun.TargetConnectionName;
                    }
                    break;
                case QcCounterType.MappedObjects:
                    if (stepRun.StepConfig.SourceConnectionId == connId)
                    {
                        name = QCCounterNames.SrcObjMappedThisRun;
                        connectionName = stepRun.SourceConnectionName;
                    }
                    else if (stepRun.StepConfig.TargetConnectionId == connId)
                    {
                        name = QCCounterNames.TgtObjMappedThisRun;
                        connectionName = stepRun.TargetConnectionName;
                    }
                    break;
                case QcCounterType.UnmappedObjects:
                    if (stepRun.StepConfig.SourceConnectionId == connId)
                    {
                        name = QCCounterNames.SrcObjUnmappedThisRun;
                        connectionName = stepRun.SourceConnectionName;
                    }
                    else if (stepRun.StepConfig.TargetConnectionId == connId)
                    {
                        name = QCCounterNames.TgtObjUnmappedThisRun;
                        connectionName = stepRun.TargetConnectionName;
                    }
                    break;
                case QcCounterType.ImportObjectsArrangedFromDuplicates:
                    if (stepRun.StepConfig.SourceConnectionId == connId)
                    {
                        name = QCCounterNames.SrcImportObjectsArrangedFromDuplicates;
                        connectionName = stepRun.SourceConnectionName;
                    }
                    else if (stepRun.StepConfig.TargetConnectionId == connId)
                    {
                        name = QCCounterNames.TgtImportObjectsArrangedFromDuplicates;
                        connectionName = stepRun.TargetConnectionName;
                    }
                    break;
                // The four operation-related types set the connection to the target side whatever
                // connId holds, and each throws NotImplementedException for any step type other
                // than Provision, Update or Deprovision.
                case QcCounterType.TestModeOperations:
                    connectionName = stepRun.TargetConnectionName;
                    switch (stepType)
                    {
                        case SyncSettingsType.Provision:
                            name = QCCounterNames.ObjToProvision;
                            break;
                        case SyncSettingsType.Update:
                            name = QCCounterNames.ObjToUpdate;
                            break;
                        case SyncSettingsType.Deprovision:
                            name = QCCounterNames.ObjToDeprovision;
                            break;
                        default:
                            throw new NotImplementedException(string.Format("StepType {0} is not implementing", stepType));
                    }
                    break;
                case QcCounterType.OperationCreationErrors:
                    connectionName = stepRun.TargetConnectionName;
                    switch (stepType)
                    {
                        case SyncSettingsType.Provision:
                            name = QCCounterNames.ProvisionRequestErrors;
                            break;
                        case SyncSettingsType.Update:
                            name = QCCounterNames.UpdateRequestErrors;
                            break;
                        case SyncSettingsType.Deprovision:
                            name = QCCounterNames.DeprovisionRequestErrors;
                            break;
                        default:
                            throw new NotImplementedException(string.Format("StepType {0} is not implementing", stepType));
                    }
                    break;
                case QcCounterType.SuccessOperations:
                    connectionName = stepRun.TargetConnectionName;
                    switch (stepType)
                    {
                        case SyncSettingsType.Provision:
                            name = QCCounterNames.ProvisionedObj;
                            break;
                        case SyncSettingsType.Update:
                            name = QCCounterNames.UpdatedObj;
                            break;
                        case SyncSettingsType.Deprovision:
                            name = QCCounterNames.DeprovisionedObj;
                            break;
                        default:
                            throw new NotImplementedException(string.Format("StepType {0} is not implementing", stepType));
                    }
                    break;
                case QcCounterType.FailedOperations:
                    connectionName = stepRun.TargetConnectionName;
                    switch (stepType)
                    {
                        case SyncSettingsType.Provision:
                            name = QCCounterNames.ProvisionErrors;
                            break;
                        case SyncSettingsType.Update:
                            name = QCCounterNames.UpdateErrors;
                            break;
                        case SyncSettingsType.Deprovision:
                            name = QCCounterNames.DeprovisionErrors;
                            break;
                        default:
                            throw new NotImplementedException(string.Format("StepType {0} is not implementing", stepType));
                    }
                    break;
                // Any counter type without a case throws here. That includes NotFilteredObjects
                // and NotMappedAndAmbiguityObjects, so the skip in GetConvertedCounters is what
                // keeps those two from failing the conversion.
                default:
                    throw new NotImplementedException(string.Format("CounterType {0} is not implementing",
                        counter.CounterType));
            }

            // Reached with an empty name when an object counter's connection id matched neither
            // the source nor the target connection of the step.
            if (string.IsNullOrEmpty(name))
            {
                throw new Exception("Connection is not source or target connection!");
            }

            counterName = name;
            connName = connectionName;
        }

        /// <summary>
        /// Joins three sources into one record: the counter name and type come from the converted
        /// counter, the connection names and step details from the step run, and the objects,
        /// request and error message from the stored operation.
        /// </summary>
        private static QCSyncHistoryOperation GetConvertedOperation(
            SyncHistoryOperation operation,
            IWorkflowStepSyncHistoryRun stepRun, QCSyncHistoryStepCounter counter)
        {
            if (operation == null)
            {
                throw new ArgumentNullException("operation");
            }

            if (stepRun == null)
            {
                throw new ArgumentNullException("stepRun");
            }

            if (counter == null)
            {
                throw new ArgumentNullException("counter");
            }

            return new QCSyncHistoryOperation
                       {
                           CounterName = counter.Name,
                           CounterType = counter.CounterType,
                           DstConnectionName = stepRun.TargetConnectionName,
                           DstObject = operation.TargetObject,
                           Request = operation.OperationRequest,
                           SrcConnectionName = stepRun.SourceConnectionName,
                           SrcObject = operation.SourceObject,
                           StepName = stepRun.StepConfig.Name,
                           StepNumber = stepRun.StepConfig.OrderInWorkflow,
                           StepType = stepRun.StepConfig.StepSyncSettings.Type,
                           ErrorMessage = operation.ErrorMessage
                       };
        }

        /// <summary>
        /// Turns the public operation filter into the manager's arguments. NumberOfObjects becomes
        /// topNumber unchanged, and the three property hashtables are converted in a fixed order
        /// (source, then target, then request), each tagged with its side. For example, if
        /// SrcFilter yields two property filters, DstFilter is null and RequestFilter yields one,
        /// the array holds three: two SourceObject filters followed by one Request filter.
        /// </summary>
        private static OperationPropertyFilter[] GetOperationPropertyFilters(FilterForOperations filter, out int topNumber) {

            // A missing filter means no property constraints; topNumber is set to -1 so the out
            // parameter is always assigned before return.
            if (filter == null)
            {
                topNumber = -1;
                return EmptyArray<OperationPropertyFilter>.Instance;
            }

            topNumber = filter.NumberOfObjects;
            var ret = new List<OperationPropertyFilter>();
            
            OperationSide filteredSide;
            Hashtable filterHashtable = filter.SrcFilter;
            filteredSide = OperationSide.SourceObject;

            FillOperationPropertyFilterList(filterHashtable, filteredSide, ret);

            filterHashtable = filter.DstFilter;
            filteredSide = OperationSide.TargetObject;

            FillOperationPropertyFilterList(filterHashtable, filteredSide, ret);

            filterHashtable = filter.RequestFilter;
            filteredSide = OperationSide.Request;

            FillOperationPropertyFilterList(filterHashtable, filteredSide, ret);

            // The list is copied to an array because the manager's query methods take
            // OperationPropertyFilter[].
            OperationPropertyFilter[] retArray = ret.ToArray();
            return retArray;
        }

        /// <summary>
        /// Parses one side's hashtable into property filters and appends each, tagged with that
        /// side, to the shared list, keeping the parser's order.
        /// </summary>
        private static void FillOperationPropertyFilterList(Hashtable filterHashtable, OperationSide filteredSide, IList<OperationPropertyFilter> listToFill)
        {
            // A null hashtable means that side adds no filters; this return comes before the
            // listToFill check, so a null list goes unnoticed whenever the hashtable is null.
            if (filterHashtable == null)
            {
                return;
            }

            if (listToFill == null)
            {
                throw new ArgumentNullException("listToFill");
            }

            // The parsing of the hashtable's keys and values into PropertyFilter entries happens
            // entirely inside ToolsForPropertyFilters; this method only wraps and collects the
            // results.
            PropertyFilter[] propFilterArray = ToolsForPropertyFilters.GetPropertyFilters(filterHashtable);

            foreach (var propertyFilter in propFilterArray)
            {
                var operationFilter = new OperationPropertyFilter(propertyFilter, filteredSide);
                listToFill.Add(operationFilter);
            }
        }
    }
}
