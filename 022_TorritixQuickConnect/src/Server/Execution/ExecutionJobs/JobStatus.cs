/*
 * Holds the progress counts that execution jobs fill in through public fields, and turns them into
 * counters on demand. Each status class overrides Counters. The override pairs each count with a
 * descriptor for a counter type and a connection, plus a completion flag. Statuses for a type pair
 * report the same count once for each of the pair's two connections, while
 * ApplyOperationsJobStatus uses fixed descriptors. Because Counters is an iterator, the counters
 * are built from the field values current at the time of enumeration.
 */
#region using ...

using System;
using System.Collections.Generic;



using Torritix.QuickConnect.ServerCommon.Exceptions;
using Torritix.QuickConnect.ServerCommon.Properties;









using Torritix.QuickConnect.ServiceModelPublic;
using Torritix.QuickConnect.ServiceModel.Internal;

using Torritix.QuickConnect.UnifiedConnectorModel;

using Torritix.QuickConnect.Server.Execution;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using Torritix.QuickConnect.Common.Tools;


using NLog;



#endregion

namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    #region JobStatuses

    /// <summary>
    /// Base status with no counters of its own. StatusMessage starts out empty, not null.
    /// </summary>
    public class JobStatus
    {
        public string StatusMessage = string.Empty;

        /// <summary>
        /// Counters is evaluated lazily on each enumeration. A caller that keeps the sequence and
        /// enumerates it again later sees the field values of that later moment.
        /// </summary>
        public virtual IEnumerable<IQcCounter> Counters
        {
            get
            {
                yield break;
            }
        }
    }

    public abstract class CompletableJobStatus : JobStatus
    {
        /// <summary>
        /// A single flag that marks every counter of the status as complete at the same time.
        /// </summary>
        public bool Complete;
    }

    public class ApplyMappingJobStatus : CompletableJobStatus
    {
        private readonly ObjectsCounterDescriptor connection1Descriptor;
        private readonly ObjectsCounterDescriptor connection2Descriptor;

        public int MappingOperations;

        /// <summary>
        /// The descriptors are built once here from the pair's two connection ids. The counter
        /// values themselves are read later, in Counters.
        /// </summary>
        public ApplyMappingJobStatus(LinkedObjectTypesPair typesPair)
        {
            this.connection1Descriptor = new ObjectsCounterDescriptor(QcCounterType.MappedObjects, typesPair.Connection1Id);
            this.connection2Descriptor = new ObjectsCounterDescriptor(QcCounterType.MappedObjects, typesPair.Connection2Id);
        }

        public override IEnumerable<IQcCounter> Counters
        {
            get
            {
                // MappingOperations is reported with the same value for both connections. Unlike
                // ImportJobStatus, the last argument is always true here.
                yield return new QcCounterImpl(this.connection1Descriptor, this.MappingOperations, this.Complete, true);
                yield return new QcCounterImpl(this.connection2Descriptor, this.MappingOperations, this.Complete, true);
            }
        }
    }

    public class ApplyOperationsJobStatus : CompletableJobStatus
    {
        /// <summary>
        /// These two counts are not tied to a connection, so they use the fixed descriptors instead
        /// of ones built per connection.
        /// </summary>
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

    public class ApplyUnmappingJobStatus : CompletableJobStatus
    {
        private readonly ObjectsCounterDescriptor connection1Descriptor;
        private readonly ObjectsCounterDescriptor connection2Descriptor;

        public int ClearMappingOperations;

        /// <summary>
        /// Mirrors ApplyMappingJobStatus, but with the UnmappedObjects counter type and the
        /// ClearMappingOperations count.
        /// </summary>
        public ApplyUnmappingJobStatus(LinkedObjectTypesPair typesPair)
        {
            this.connection1Descriptor = new ObjectsCounterDescriptor(QcCounterType.UnmappedObjects, typesPair.Connection1Id);
            this.connection2Descriptor = new ObjectsCounterDescriptor(QcCounterType.UnmappedObjects, typesPair.Connection2Id);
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

    /// <summary>
    /// Counts of one import of a connection: imported, filtered out and not filtered objects, and
    /// objects arranged from duplicates.
    /// </summary>
    public class ImportJobStatus : CompletableJobStatus
    {
        private readonly Guid connectionId;

        public int ObjectsImported;

        public int ObjectsImportedWithInfo;

        public int ObjectsFiltered;

        /// <summary>
        /// Passed as the last argument of every counter this status yields, where the other
        /// statuses always pass true.
        /// </summary>
        public bool ResultsAvailable;

        public ImportJobStatus(Guid connectionId)
        {
            this.connectionId = connectionId;
        }

        public override IEnumerable<IQcCounter> Counters
        {
            get
            {
                yield return this.Counter(QcCounterType.ImportedObjects, this.ObjectsImported);
                yield return this.Counter(QcCounterType.FilteredObjects, this.ObjectsFiltered);
                // Derived rather than stored: with 10 objects imported and 3 filtered, this
                // counter reports 7.
                yield return this.Counter(QcCounterType.NotFilteredObjects, this.ObjectsImported - this.ObjectsFiltered);
                yield return this.Counter(QcCounterType.ImportObjectsArrangedFromDuplicates, this.ObjectsImportedWithInfo);
            }
        }

        /// <summary>
        /// Builds a fresh descriptor for this connection on each call, sharing the Complete and
        /// ResultsAvailable flags across all four counters.
        /// </summary>
        private IQcCounter Counter(QcCounterType type, int value)
        {
            return new QcCounterImpl(new ObjectsCounterDescriptor(type, this.connectionId), value, this.Complete, this.ResultsAvailable);
        }
    }

    /// <summary>
    /// Mapping calculation of a type pair: objects already mapped and objects newly mapped by the
    /// rules, reported for both connections; each count is complete once its stage has run.
    /// </summary>
    public class MappingOperationsJobStatus : JobStatus
    {
        private readonly Guid connection1Id;
        private readonly Guid connection2Id;

        public int AlreadyMapped;

        public int NewMapped;

        /// <summary>
        /// Governs only the AlreadyMappedObjects counters. CalcMappedByRulesComplete separately
        /// governs the ObjectsToMap counters.
        /// </summary>
        public bool CalcAlreadyMappedComplete;

        public bool CalcMappedByRulesComplete;

        public MappingOperationsJobStatus(LinkedObjectTypesPair typesPair)
        {
            this.connection1Id = typesPair.Connection1Id;
            this.connection2Id = typesPair.Connection2Id;
        }

        public override IEnumerable<IQcCounter> Counters
        {
            get
            {
                // Yields four counters, connection 1 first: AlreadyMappedObjects, then
                // ObjectsToMap, and then the same two for connection 2.
                foreach (Guid connectionId in new[] { this.connection1Id, this.connection2Id })
                {
                    yield return new QcCounterImpl(new ObjectsCounterDescriptor(QcCounterType.AlreadyMappedObjects, connectionId), this.AlreadyMapped, this.CalcAlreadyMappedComplete, true);
                    yield return new QcCounterImpl(new ObjectsCounterDescriptor(QcCounterType.ObjectsToMap, connectionId), this.NewMapped, this.CalcMappedByRulesComplete, true);
                }
            }
        }
    }

    /// <summary>
    /// Objects of one connection that stay not mapped or are ambiguous after the mapping
    /// calculation.
    /// </summary>
    public class MappingNotMappedAndAmbiguityJobStatus : JobStatus
    {
        private readonly Guid connectionId;

        public int AmbiguityObjects;

        public int NotMappedObjects;

        public bool CalcAmbiguitiesComplete;

        public bool CalcNotMappedComplete;

        public MappingNotMappedAndAmbiguityJobStatus(Guid connectionId)
        {
            this.connectionId = connectionId;
        }

        public override IEnumerable<IQcCounter> Counters
        {
            get
            {
                yield return new QcCounterImpl(new ObjectsCounterDescriptor(QcCounterType.AmbiguityObjects, this.connectionId), this.AmbiguityObjects, this.CalcAmbiguitiesComplete, true);
                yield return new QcCounterImpl(new ObjectsCounterDescriptor(QcCounterType.NotMappedObjects, this.connectionId), this.NotMappedObjects, this.CalcNotMappedComplete, true);
                // A combined counter. With 2 ambiguous and 5 not mapped objects it reports 7, and
                // it counts as complete only after both calculations have been flagged complete.
                yield return new QcCounterImpl(new ObjectsCounterDescriptor(QcCounterType.NotMappedAndAmbiguityObjects, this.connectionId),
                                               this.AmbiguityObjects + this.NotMappedObjects, this.CalcAmbiguitiesComplete && this.CalcNotMappedComplete, true);
            }
        }
    }

    /// <summary>
    /// Unmapping calculation of a type pair: objects to unmap, reported for both connections.
    /// </summary>
    public class UnmappingOperationsJobStatus : JobStatus
    {
        private readonly Guid connection1Id;
        private readonly Guid connection2Id;

        public int NewUnmapped;

        public bool CalcUnmappedComplete;

        public UnmappingOperationsJobStatus(LinkedObjectTypesPair typesPair)
        {
            this.connection1Id = typesPair.Connection1Id;
            this.connection2Id = typesPair.Connection2Id;
        }

        public override IEnumerable<IQcCounter> Counters
        {
            get
            {
                // The same NewUnmapped value is reported once for each connection, with one
                // completion flag shared by both.
                yield return new QcCounterImpl(new ObjectsCounterDescriptor(QcCounterType.ObjectsToUnmap, this.connection1Id), this.NewUnmapped, this.CalcUnmappedComplete, true);
                yield return new QcCounterImpl(new ObjectsCounterDescriptor(QcCounterType.ObjectsToUnmap, this.connection2Id), this.NewUnmapped, this.CalcUnmappedComplete, true);
            }
        }
    }

    #endregion
}
