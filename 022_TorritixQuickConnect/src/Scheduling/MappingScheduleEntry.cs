/*
 * A schedule entry that, when executed, starts a mapping run through the execution manager for one
 * pair of linked connections and one pair of linked object types. Any failure while starting the
 * run is logged as a warning and not rethrown, so callers of Execute never see it. Equality and
 * hashing use both ids, so two entries for the same pairs compare equal and collapse in hashed
 * collections.
 */
using System;
using NLog;

namespace Torritix.QuickConnect.Scheduling
{
    internal class MappingScheduleEntry : IScheduleEntry
    {
        public Guid LinkedConnectionsPairId
        {
            get
            {
                return connectionsPairId;
            }
        }

        public Guid LinkedObjectTypesPairId
        {
            get
            {
                return typesPairId;
            }
        }

        public MappingScheduleEntry(Guid connectionsPairId, Guid typesPairId)
        {
            log.Debug("connectionsPairId: {0}", connectionsPairId);
            log.Debug("typesPairId: {0}", typesPairId);

            this.connectionsPairId = connectionsPairId;
            this.typesPairId = typesPairId;
        }

        public void Execute()
        {
            log.Debug("{");

            try
            {
                // The guard skips formatting the two Guids when debug logging is off.
                if (log.IsDebugEnabled)
                {
                    log.Debug("Run mapping from scheduler. connectionsPairId: {0}, typesPairId: {1}",
                              LinkedConnectionsPairId,
                              LinkedObjectTypesPairId);
                }

                Server.Managers.ExecutionManager.StartMappingBySchedule(LinkedConnectionsPairId, LinkedObjectTypesPairId);
            }
            catch (Exception ex)
            {
                log.WarnException("Failed!", ex);
            }
            finally
            {
                log.Debug("}");
            }
        }

        public override bool Equals(object obj)
        {
            var mappingScheduleEntry = obj as MappingScheduleEntry;

            // The type and the connections pair id must match before the object types pair id
            // decides; null or other types give false.
            if (mappingScheduleEntry != null && mappingScheduleEntry.LinkedConnectionsPairId.Equals(LinkedConnectionsPairId))
            {
                return mappingScheduleEntry.LinkedObjectTypesPairId.Equals(LinkedObjectTypesPairId);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Summing stays consistent with Equals because equal entries have equal ids; entries
            // with the two ids swapped get the same hash without being equal.
            return LinkedConnectionsPairId.GetHashCode() + LinkedObjectTypesPairId.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("MappingScheduleEntry. connectionsPairId: {0}, typesPairId: {1}",
                                 LinkedConnectionsPairId,
                                 LinkedObjectTypesPairId);
        }

        private static readonly NLog.Logger log = LogManager.GetCurrentClassLogger();
        private readonly Guid connectionsPairId;
        private readonly Guid typesPairId;
    }
}
