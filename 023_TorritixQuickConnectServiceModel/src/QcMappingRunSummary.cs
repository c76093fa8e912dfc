/*
 * Gives callers one read-only view of a mapping run, whether it comes from a live notification or
 * from sync history. QcMappingRunSummary declares the members. QcMappingNotificationRunSummary
 * reads them from a MappingStatus, and QcMappingSyncHistoryRunSummary reads them from an
 * IMappingSyncHistoryRun. Both subclasses keep the wrapped object and forward each getter to it on
 * every read, except MappingRunCounters, which each constructor builds once from the counters,
 * both connection ids and both connection names. Status goes through the ConvertRunStatus
 * extension, and EndTime stays null until the run reports that it has finished.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Subclasses must assign MappingRunCounters in their constructor, because the base class
    /// leaves it null and only derived classes can set it.
    /// </summary>
    public abstract class QcMappingRunSummary
    {
        /// <summary>
        /// Protected, so instances exist only as one of the derived summaries; the base class holds
        /// no state apart from MappingRunCounters.
        /// </summary>
        protected QcMappingRunSummary()
        {
        }

        public abstract long RunId { get; }
        public abstract string ErrorMessage { get; }
        public abstract bool IsScheduled { get; }
        public abstract Guid ServiceId { get; }
        public abstract string ServiceName { get; }
        /// <summary>
        /// Implementations map the internal RunStatus through ConvertRunStatus, so a status other
        /// than Failed, PartialSuccess or Success makes this getter throw ArgumentException.
        /// </summary>
        public abstract QcRunStatus Status { get; }
        public abstract DateTime? StartTime { get; }
        /// <summary>
        /// Both implementations return null while IsFinished is false, even if the source holds an
        /// end time.
        /// </summary>
        public abstract DateTime? EndTime { get; }
        public abstract bool IsFinished { get; }

        public abstract Guid ConnectionId1 { get; }
        public abstract Guid ConnectionId2 { get; }

        /// <summary>
        /// Meant for ConnectionId1 or ConnectionId2; both implementations pass the id straight to
        /// the wrapped source, so what any other id returns depends on that source.
        /// </summary>
        public abstract string GetConnectionName(Guid connectionId);
        public abstract string GetObjectType(Guid connectionId);

        /// <summary>
        /// Set once by each constructor; the connection names passed into the counters are looked
        /// up at that moment rather than on each read.
        /// </summary>
        public QcMappingRunCounters MappingRunCounters { get; protected set; }
    }


    /// <summary>
    /// Summary for a run reported by a notification, created internally from a MappingStatus that
    /// every getter reads again on each call.
    /// </summary>
    class QcMappingNotificationRunSummary : QcMappingRunSummary
    {
        MappingStatus MappingStatus { get; set; }

        /// <summary>
        /// The connection names are resolved by calling ConnectionName with each of the status's
        /// own two connection ids, in the order Connection1Id, then Connection2Id.
        /// </summary>
        internal QcMappingNotificationRunSummary(MappingStatus mappingStatus)
        {
            MappingStatus = mappingStatus;

            MappingRunCounters = new QcMappingRunCounters(mappingStatus.Counters, mappingStatus.Connection1Id, mappingStatus.Connection2Id,
                mappingStatus.ConnectionName(mappingStatus.Connection1Id), mappingStatus.ConnectionName(mappingStatus.Connection2Id));
        }

        public override long RunId
        {
            get
            {
                return MappingStatus.RunId;
            }
        }

        public override string ErrorMessage
        {
            get
            {
                return MappingStatus.ErrorMessage;
            }
        }

        public override bool IsScheduled
        {
            get
            {
                return MappingStatus.IsScheduled;
            }
        }

        public override Guid ServiceId
        {
            get
            {
                return MappingStatus.ServiceId;
            }
        }

        public override string ServiceName
        {
            get
            {
                return MappingStatus.ServiceName;
            }
        }

        public override QcRunStatus Status
        {
            get
            {
                return MappingStatus.Status.ConvertRunStatus();
            }
        }

        public override DateTime? StartTime
        {
            get
            {
                return MappingStatus.StartTime;
            }
        }

        public override DateTime? EndTime
        {
            get
            {
                // Checked first, so a run in progress never exposes an end time; for example, with
                // IsFinished false this returns null whatever MappingStatus.EndTime holds.
                if (!IsFinished)
                {
                    return null;
                }

                return MappingStatus.EndTime;
            }
        }

        public override bool IsFinished
        {
            get
            {
                return MappingStatus.IsFinished;
            }
        }

        public override Guid ConnectionId1
        {
            get
            {
                return MappingStatus.Connection1Id;
            }
        }

        public override Guid ConnectionId2
        {
            get
            {
                return MappingStatus.Connection2Id;
            }
        }

        public override string GetConnectionName(Guid connectionId)
        {
            return MappingStatus.ConnectionName(connectionId);
        }

        public override string GetObjectType(Guid connectionId)
        {
            return MappingStatus.ObjectType(connectionId);
        }
    }

    /// <summary>
    /// The same mapping summary backed by a stored sync-history run instead of a live notification;
    /// every member reads the history record on each access.
    /// </summary>
    class QcMappingSyncHistoryRunSummary : QcMappingRunSummary
    {
        IMappingSyncHistoryRun MappingSyncHistoryRun { get; set; }

        public override long RunId
        {
            get
            {
                return MappingSyncHistoryRun.RunId;
            }
        }

        public override string ErrorMessage
        {
            get
            {
                return MappingSyncHistoryRun.ErrorMessage;
            }
        }

        public override bool IsScheduled
        {
            get
            {
                return MappingSyncHistoryRun.IsScheduled;
            }
        }

        public override Guid ServiceId
        {
            get
            {
                return MappingSyncHistoryRun.ServiceId;
            }
        }

        public override string ServiceName
        {
            get
            {
                return MappingSyncHistoryRun.ServiceName;
            }
        }

        public override QcRunStatus Status
        {
            get
            {
                return MappingSyncHistoryRun.Status.ConvertRunStatus();
            }
        }

        public override DateTime? StartTime
        {
            get
            {
                return MappingSyncHistoryRun.StartTime;
            }
        }

        public override DateTime? EndTime
        {
            get
            {
                // Same rule as the notification summary: an unfinished run reports no end time.
                if (!IsFinished)
                {
                    return null;
                }

                return MappingSyncHistoryRun.EndTime;
            }
        }

        public override bool IsFinished
        {
            get
            {
                return MappingSyncHistoryRun.IsFinished;
            }
        }

        public override Guid ConnectionId1
        {
            get
            {
                return MappingSyncHistoryRun.Connection1Id;
            }
        }

        public override Guid ConnectionId2
        {
            get
            {
                return MappingSyncHistoryRun.Connection2Id;
            }
        }

        public override string GetConnectionName(Guid connectionId)
        {
            return MappingSyncHistoryRun.ConnectionName(connectionId);
        }

        public override string GetObjectType(Guid connectionId)
        {
            return MappingSyncHistoryRun.ObjectType(connectionId);
        }

        /// <summary>
        /// A null run throws NullReferenceException here, because its members are read at once to
        /// build MappingRunCounters from the counters, both ids and the names for Connection1Id and
        /// Connection2Id.
        /// </summary>
        internal QcMappingSyncHistoryRunSummary(IMappingSyncHistoryRun mappingSyncHistoryRun)
        {
            MappingSyncHistoryRun = mappingSyncHistoryRun;

            MappingRunCounters = new QcMappingRunCounters(mappingSyncHistoryRun.Counters, mappingSyncHistoryRun.Connection1Id, mappingSyncHistoryRun.Connection2Id,
                mappingSyncHistoryRun.ConnectionName(mappingSyncHistoryRun.Connection1Id), mappingSyncHistoryRun.ConnectionName(mappingSyncHistoryRun.Connection2Id));

        }
    }
}
