#region using ...

using System.Collections.Generic;


using Objects = Torritix.QuickConnect.ServerCommon.Objects;

using Torritix.QuickConnect.ServerCommon.Exceptions;
using Torritix.QuickConnect.ServerCommon.Properties;

using Torritix.QuickConnect.CommonResources;

using Torritix.QuickConnect.Server.Database;

using Torritix.QuickConnect.ConnectorComponents.DataObjects;
using Torritix.QuickConnect.ConnectorComponents.Exceptions;

using Torritix.QuickConnect.ConnectorComponents.Search;

using Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;

using Torritix.QuickConnect.ConnectorSchema;
using Torritix.QuickConnect.ConnectorSchema.Containers;

using Torritix.QuickConnect.Extensions;

using Torritix.QuickConnect.ProvisioningEngine;

using Torritix.QuickConnect.ServiceModelPublic;
using Torritix.QuickConnect.ServiceModel.Internal;

using Torritix.QuickConnect.UnifiedConnectorModel;

using Torritix.QuickConnect.Server.Execution;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using Torritix.QuickConnect.ProvisioningEngine.ExecutionContext.JobAction;
using Torritix.QuickConnect.Common.Tools;

using Torritix.QuickConnect.Common.Helpers.TypeConversion;

using NLog;
using Torritix.QuickConnect.Common.Serviceable;

using Managers = Torritix.QuickConnect.QcProjects.Managers;

using Torritix.QuickConnect.Common.Execution.ExecutionBase;
using Torritix.QuickConnect.Common.ExecutionStorage;

#endregion

namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    #region JobStatuses

    /// <summary>
    /// Base job status with a message and no counters by default.
    /// </summary>
    public class JobStatus
    {
        public string StatusMessage = string.Empty;

        public virtual IEnumerable<IQcCounter> Counters
        {
            get
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// Adds a completion flag that derived statuses pass into every counter they report.
    /// </summary>
    public abstract class CompletableJobStatus : JobStatus
    {
        public bool Complete;
    }

    /// <summary>
    /// Reports the mapping operations count once per connection of the type pair, both with the
    /// same value.
    /// </summary>
    public class ApplyMappingJobStatus : CompletableJobStatus
    {
        private readonly ObjectsCounterDescriptor connection1Descriptor;
        private readonly ObjectsCounterDescriptor connection2Descriptor;

        public int MappingOperations;

        /// <summary>
        /// Counter descriptors are fixed per connection id at construction; the type pair is not
        /// kept.
        /// </summary>
        public ApplyMappingJobStatus(LinkedObjectTypesPair typesPair)
        {
            this.connection1Descriptor = new ObjectsCounterDescriptor(QcCounterType.MappingOperations, typesPair.Connection1Id);
            this.connection2Descriptor = new ObjectsCounterDescriptor(QcCounterType.MappingOperations, typesPair.Connection2Id);
        }

        public override IEnumerable<IQcCounter> Counters
        {
            get
            {
                yield return new QcCounterImpl(this.connection1Descriptor, this.MappingOperations, this.Complete, true);
                yield return new QcCounterImpl(this.connection2Descriptor, this.MappingOperations, this.Complete, true);
            }
        }
    }

    /// <summary>
    /// Reports success and failed operation counts with shared descriptors that are not tied to a
    /// connection.
    /// </summary>
    public class ApplyOperationsJobStatus : CompletableJobStatus
    {
        public int SuccessOperations;

        public int FailedOperations;

        public override IEnumerable<IQcCounter> Counters
        {
            get
            {
                yield return new QcCounterImpl(WellKnownCounterDescriptors.SuccessOperationsCounterDescriptor, this.SuccessOperations, this.Complete, true);
                yield return new QcCounterImpl(WellKnownCounterDescriptors.FailedOperationsCounterDescriptor, this.FailedOperations, this.Complete, true);
            }
        }
    }

    /// <summary>
    /// Reports the unmapping operations count once per connection of the type pair, both with the
    /// same value.
    /// </summary>
    public class ApplyUnmappingJobStatus : CompletableJobStatus
    {
        private readonly ObjectsCounterDescriptor connection1Descriptor;
        private readonly ObjectsCounterDescriptor connection2Descriptor;

        public int ClearMappingOperations;

        public ApplyUnmappingJobStatus(LinkedObjectTypesPair typesPair)
        {
            this.connection1Descriptor = new ObjectsCounterDescriptor(QcCounterType.UnmappingOperations, typesPair.Connection1Id);
            this.connection2Descriptor = new ObjectsCounterDescriptor(QcCounterType.UnmappingOperations, typesPair.Connection2Id);
        }

        public override IEnumerable<IQcCounter> Counters
        {
            get
            {
                yield return new QcCounterImpl(this.connection1Descriptor, this.ClearMappingOperations, this.Complete, true);
                yield return new QcCounterImpl(this.connection2Descriptor, this.ClearMappingOperations, this.Complete, true);
            }
        }
    }

    #endregion
}
