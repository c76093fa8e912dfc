using System;
using System.Collections.Generic;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

using NLog;

namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    /// <summary>
    /// Applies calculated mapping operations to the mapping storage one by one: a failing
    /// operation is reported as a failed result and the others still run. Every result is raised
    /// as a new operation, and the count of applied operations as progress.
    /// </summary>
    internal abstract class ApplyMappingJobBase<TStatus> : ExecutionBaseImpl, IJobExecutionProgress, IMappingOperationsSource
        where TStatus : CompletableJobStatus
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly Guid serviceId;
        private readonly string serviceName;
        private readonly ISyncRunConfiguration runConfiguration;
        private readonly JobExecutionProgressHelper executionProgressHelper = new JobExecutionProgressHelper();
        protected readonly IMappingSubStorage mappingSubStorage;
        protected readonly TStatus status;

        protected ApplyMappingJobBase(Guid serviceId, string serviceName, ISyncRunConfiguration runConfiguration,
            IMappingSubStorage mappingSubStorage, TStatus status)
        {
            this.serviceId = serviceId;
            this.serviceName = serviceName;
            this.runConfiguration = runConfiguration;
            this.mappingSubStorage = mappingSubStorage;
            this.status = status;
        }

        public event EventHandler<JobExecutionProgressEventArgs> ExecutionProgress;

        public event EventHandler<MappingOperationEventArgs> NewOperation;

        public override void Execute()
        {
            try
            {
                foreach (IMappingOperation operation in GetOperations())
                {
                    if (shouldStop)
                    {
                        break;
                    }
                    var result = new MappingOperationResult { Operation = operation, ServiceId = this.serviceId, ServiceName = this.serviceName };
                    try
                    {
                        ApplyOperation(CreateMappingData(operation));
                        CountAppliedOperation();
                    }
                    catch (Exception ex)
                    {
                        log.DebugException("failed to apply mapping operation", ex);
                        result.ErrorMessage = Utils.BuildExceptionMessage(ex);
                    }
                    result.OperationTime = DateTime.Now;
                    OnNewOperation(result);
                    OnExecutionProgress(false);
                }
                if (!shouldStop)
                {
                    this.status.Complete = true;
                }
            }
            finally
            {
                OnExecutionProgress(true);
            }
        }

        protected abstract IEnumerable<IMappingOperation> GetOperations();

        protected abstract void ApplyOperation(MappingData mappingData);

        protected abstract void CountAppliedOperation();

        /// <summary>
        /// The anchors of both objects, each built from the unique id attributes of its
        /// connection.
        /// </summary>
        private MappingData CreateMappingData(IMappingOperation operation)
        {
            var mappingData = new MappingData { MappingType = operation.MappingType };
            foreach (Guid connectionId in new[] { operation.Connection1Id, operation.Connection2Id })
            {
                SystemEntry entry = operation.Object[connectionId];
                mappingData.Anchor[connectionId] = entry.CreateAnchor(this.runConfiguration.Connection(connectionId).UniqueIdAttributes);
            }
            return mappingData;
        }

        private void OnNewOperation(MappingOperationResult result)
        {
            EventHandler<MappingOperationEventArgs> handler = NewOperation;
            if (handler != null)
            {
                handler(this, new MappingOperationEventArgs(result));
            }
        }

        private void OnExecutionProgress(bool forceSend)
        {
            EventHandler<JobExecutionProgressEventArgs> handler = ExecutionProgress;
            if (handler != null)
            {
                this.executionProgressHelper.SendExecutionProgress(handler, this, this.status, forceSend);
            }
        }
    }

    /// <summary>
    /// Saves the new mappings that the mapping calculation found.
    /// </summary>
    internal class ApplyMappingJob : ApplyMappingJobBase<ApplyMappingJobStatus>
    {
        private readonly ExecutionStorage.IMappingOperations mappingOperations;

        public ApplyMappingJob(Guid serviceId, string serviceName, ISyncRunConfiguration runConfiguration,
            ExecutionStorage.IMappingOperations mappingOperations, IMappingSubStorage mappingSubStorage, LinkedObjectTypesPair linkedTypesPair)
            : base(serviceId, serviceName, runConfiguration, mappingSubStorage, new ApplyMappingJobStatus(linkedTypesPair))
        {
            this.mappingOperations = mappingOperations;
        }

        protected override IEnumerable<IMappingOperation> GetOperations()
        {
            return this.mappingOperations.GetNewMappingOperations();
        }

        protected override void ApplyOperation(MappingData mappingData)
        {
            this.mappingSubStorage.SaveMappingData(mappingData);
        }

        protected override void CountAppliedOperation()
        {
            this.status.MappingOperations++;
        }
    }

    /// <summary>
    /// Removes the mappings that the unmapping calculation found.
    /// </summary>
    internal class ApplyUnmappingJob : ApplyMappingJobBase<ApplyUnmappingJobStatus>
    {
        private readonly ExecutionStorage.IMappingOperations mappingOperations;

        public ApplyUnmappingJob(Guid serviceId, string serviceName, ISyncRunConfiguration runConfiguration,
            ExecutionStorage.IMappingOperations mappingOperations, IMappingSubStorage mappingSubStorage, LinkedObjectTypesPair linkedTypesPair)
            : base(serviceId, serviceName, runConfiguration, mappingSubStorage, new ApplyUnmappingJobStatus(linkedTypesPair))
        {
            this.mappingOperations = mappingOperations;
        }

        protected override IEnumerable<IMappingOperation> GetOperations()
        {
            return this.mappingOperations.GetClearMappingOperations();
        }

        protected override void ApplyOperation(MappingData mappingData)
        {
            this.mappingSubStorage.Unmap(mappingData);
        }

        protected override void CountAppliedOperation()
        {
            this.status.ClearMappingOperations++;
        }
    }
}
