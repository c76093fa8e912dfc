/*
 * Answers detail queries about a single mapping run by reading counters from the run summary and
 * asking the sync history manager for the entries behind them, always keyed by the run's RunId.
 * Three private helpers do the querying: a null counter or null internal counter gives an empty
 * array without a query, and otherwise the counter's descriptor, cast to ObjectsCounterDescriptor,
 * is passed on with the filter. Methods taking a QcMappedObjectsPairFilter may switch to the
 * counter whose name ends in 1 when the default one describes another connection. Duplicate and
 * related-object lookups skip counters and query the manager directly.
 */
using System.Collections.Generic;
using SystemEntry = Torritix.QuickConnect.UnifiedConnectorModel.SystemEntry;
using System;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using SqlGuid=System.Nullable<System.Guid>;

namespace Torritix.QuickConnect.ServiceModel
{
	public class QcMappingRunDetailsProvider
	{
		/// <summary>
		/// The run whose counters and RunId drive every query; it is not null-checked, so a null
		/// summary fails on the first query.
		/// </summary>
		private readonly QcMappingRunSummary runSummary;
		/// <summary>
		/// The manager that runs the actual history lookups; this class only picks counters and
		/// arguments.
		/// </summary>
		private readonly QcSyncHistoryManager syncHistory;

		#region Constructor

		/// <summary>
		/// Internal, so instances come from within this assembly; both arguments are stored as
		/// given.
		/// </summary>
		internal QcMappingRunDetailsProvider(QcSyncHistoryManager syncHistory, QcMappingRunSummary runSummary)
		{
			this.syncHistory = syncHistory;
			this.runSummary = runSummary;
		}

		#endregion Constructor

		/// <summary>
		/// The connection id only chooses which counter is read; the filter goes to the manager
		/// unchanged, as in the five similar methods below.
		/// </summary>
		public IEnumerable<SystemEntry> GetProcessedObjects(Guid connectionId, QcEntryFilter filter = null)
		{
			return GetCounterResultsAsSystemEntry(runSummary.MappingRunCounters.GetProcessedObjectsCounter(connectionId),
												  filter);
		}

		public IEnumerable<SystemEntry> GetObjectsFormedFromDuplicates(Guid connectionId, QcEntryFilter filter = null)
		{
			return GetCounterResultsAsSystemEntry(runSummary.MappingRunCounters.GetObjectsFormedFromDuplicates(connectionId),
												  filter);
		}

		/// <summary>
		/// Out-of-scope and in-scope objects come from separate per-connection counters, so the two
		/// results are read independently.
		/// </summary>
		public IEnumerable<SystemEntry> GetOutOfScopeObjects(Guid connectionId, QcEntryFilter filter = null)
		{
			return GetCounterResultsAsSystemEntry(runSummary.MappingRunCounters.GetOutOfScopeObjectsCounter(connectionId),
												  filter);
		}

		public IEnumerable<SystemEntry> GetInScopeObjects(Guid connectionId, QcEntryFilter filter = null)
		{
			return GetCounterResultsAsSystemEntry(runSummary.MappingRunCounters.GetInScopeObjectsCounter(connectionId),
												  filter);
		}

		/// <summary>
		/// Objects not mapped for the connection; an absent counter yields an empty sequence via
		/// the helper.
		/// </summary>
		public IEnumerable<SystemEntry> GetNotMappedObjects(Guid connectionId, QcEntryFilter filter = null)
		{
			return GetCounterResultsAsSystemEntry(runSummary.MappingRunCounters.GetNotMappedObjectsCounter(connectionId),
												  filter);
		}

		public IEnumerable<SystemEntry> GetAmbiguities(Guid connectionId, QcEntryFilter filter = null)
		{
			return GetCounterResultsAsSystemEntry(runSummary.MappingRunCounters.GetAmbiguitiesCounter(connectionId), filter);
		}

        /// <summary>
        /// Example: MappedObjects is described for connection A and filter.ConnectionId is B.
        /// MappedObjects1 is then checked and used only if its descriptor names B; otherwise the
        /// query still runs on A's counter. A null filter always uses MappedObjects.
        /// </summary>
        public IEnumerable<QcMappedObjectsPair> GetMappedObjects(QcMappedObjectsPairFilter filter = null)
        {
            var runMappedObjectsCounter = runSummary.MappingRunCounters.MappedObjects;

            // Switching is only attempted when there is a filter and a default counter with an
            // internal counter to compare.
            if (filter != null && runMappedObjectsCounter != null && runMappedObjectsCounter.InternalCounter != null)
            {
                //check if you use correct counter
                var connectionId = filter.ConnectionId;
                // A descriptor of another type casts to null, which keeps the default counter.
                var descriptor = runMappedObjectsCounter.InternalCounter.Descriptor as ObjectsCounterDescriptor;
                if (descriptor != null && descriptor.ConnectionId != connectionId)
                {
                    //take another counter
                    var runMappedObjectsCounter2 = runSummary.MappingRunCounters.MappedObjects1;
                    var descriptor2 = runMappedObjectsCounter2.InternalCounter.Descriptor as ObjectsCounterDescriptor;
                    // This requires an exact match; no further counter is tried.
                    if (descriptor2 != null && descriptor2.ConnectionId == connectionId)
                    {
                        runMappedObjectsCounter = runMappedObjectsCounter2;
                    }
                }
            }

            // The possibly switched counter goes to the helper together with the filter, so a null
            // counter still yields an empty sequence.
            return GetCounterResultsAsMappingOperations(runMappedObjectsCounter, filter);
        }

        /// <summary>
        /// Counter selection follows GetMappedObjects, with ObjectsToMap and ObjectsToMap1 as the
        /// two candidates.
        /// </summary>
        public IEnumerable<QcMappedObjectsPair> GetObjectsToMap(QcMappedObjectsPairFilter filter = null)
        {
            var runObjectsToMapCounter = runSummary.MappingRunCounters.ObjectsToMap;

            if (filter != null && runObjectsToMapCounter != null && runObjectsToMapCounter.InternalCounter != null)
            {
                //check if you use correct counter
                var connectionId = filter.ConnectionId;
                var descriptor = runObjectsToMapCounter.InternalCounter.Descriptor as ObjectsCounterDescriptor;
                if (descriptor != null && descriptor.ConnectionId != connectionId)
                {
                    //take another counter
                    var runObjectsToMapCounter2 = runSummary.MappingRunCounters.ObjectsToMap1;
                    var descriptor2 = runObjectsToMapCounter2.InternalCounter.Descriptor as ObjectsCounterDescriptor;
                    if (descriptor2 != null && descriptor2.ConnectionId == connectionId)
                    {
                        runObjectsToMapCounter = runObjectsToMapCounter2;
                    }
                }
            }

            // The chosen counter and the filter both go to the shared mapping-pair helper.
            return GetCounterResultsAsMappingOperations(runObjectsToMapCounter, filter);
        }

        /// <summary>
        /// Counter selection follows GetMappedObjects, with ObjectsToUnmap and ObjectsToUnmap1 as
        /// the two candidates.
        /// </summary>
        public IEnumerable<QcMappedObjectsPair> GetObjectsToUnmap(QcMappedObjectsPairFilter filter = null)
        {
            var runObjectsToUnmapCounter = runSummary.MappingRunCounters.ObjectsToUnmap;

            if (filter != null && runObjectsToUnmapCounter != null && runObjectsToUnmapCounter.InternalCounter != null)
            {
                //check if you use correct counter
                var connectionId = filter.ConnectionId;
                var descriptor = runObjectsToUnmapCounter.InternalCounter.Descriptor as ObjectsCounterDescriptor;
                if (descriptor != null && descriptor.ConnectionId != connectionId)
                {
                    //take another counter
                    var runObjectsToUnmapCounter2 = runSummary.MappingRunCounters.ObjectsToUnmap1;
                    var descriptor2 = runObjectsToUnmapCounter2.InternalCounter.Descriptor as ObjectsCounterDescriptor;
                    if (descriptor2 != null && descriptor2.ConnectionId == connectionId)
                    {
                        runObjectsToUnmapCounter = runObjectsToUnmapCounter2;
                    }
                }
            }

            return GetCounterResultsAsMappingOperations(runObjectsToUnmapCounter, filter);
        }

        /// <summary>
        /// Without a filter no counter switch happens; ObjectsMappedInThisRun is read and the start
        /// result is handed to the manager unchanged.
        /// </summary>
        public IEnumerable<QcMappingOperationResult> GetObjectsMappedInThisRun(QcMappingOperationResult qcMappingOperationResultToStart = null)
        {
            return GetCounterResultsAsMappingOperationResults(runSummary.MappingRunCounters.ObjectsMappedInThisRun, null, qcMappingOperationResultToStart);
        }

		/// <summary>
		/// Picks between ObjectsMappedInThisRun and ObjectsMappedInThisRun1 by the filter's
		/// ConnectionId, as GetMappedObjects does, and also forwards the filter itself.
		/// </summary>
		public IEnumerable<QcMappingOperationResult> GetObjectsMappedInThisRun(QcMappedObjectsPairFilter filter,
                                                                               QcMappingOperationResult qcMappingOperationResultToStart = null)
        {
            var runMappedObjectsCounter = runSummary.MappingRunCounters.ObjectsMappedInThisRun;

            if (filter != null && runMappedObjectsCounter != null && runMappedObjectsCounter.InternalCounter != null)
            {
                //check if you use correct counter
                var connectionId = filter.ConnectionId;
                var descriptor = runMappedObjectsCounter.InternalCounter.Descriptor as ObjectsCounterDescriptor;
                if (descriptor != null && descriptor.ConnectionId != connectionId)
                {
                    //take another counter
                    var runMappedObjectsCounter2 = runSummary.MappingRunCounters.ObjectsMappedInThisRun1;
                    var descriptor2 = runMappedObjectsCounter2.InternalCounter.Descriptor as ObjectsCounterDescriptor;
                    if (descriptor2 != null && descriptor2.ConnectionId == connectionId)
                    {
                        runMappedObjectsCounter = runMappedObjectsCounter2;
                    }
                }
            }

			// The result depends on the counter chosen above as well as on the filter and the
			// start result.
			return GetCounterResultsAsMappingOperationResults(runMappedObjectsCounter, filter, qcMappingOperationResultToStart);
        }

		/// <summary>
		/// Unfiltered counterpart that reads ObjectsUnmappedInThisRun with a null filter.
		/// </summary>
		public IEnumerable<QcMappingOperationResult> GetObjectsUnmappedInThisRun(QcMappingOperationResult qcMappingOperationResultToStart = null)
		{
			return GetCounterResultsAsMappingOperationResults(runSummary.MappingRunCounters.ObjectsUnmappedInThisRun, null,
													 qcMappingOperationResultToStart);
		}

		/// <summary>
		/// Chooses between ObjectsUnmappedInThisRun and ObjectsUnmappedInThisRun1 by the filter's
		/// ConnectionId before querying.
		/// </summary>
		public IEnumerable<QcMappingOperationResult> GetObjectsUnmappedInThisRun(QcMappedObjectsPairFilter filter,
                                                                                 QcMappingOperationResult qcMappingOperationResultToStart = null)
		{
            var runMappedObjectsCounter = runSummary.MappingRunCounters.ObjectsUnmappedInThisRun;

            if (filter != null && runMappedObjectsCounter != null && runMappedObjectsCounter.InternalCounter != null)
            {
                //check if you use correct counter
                var connectionId = filter.ConnectionId;
                var descriptor = runMappedObjectsCounter.InternalCounter.Descriptor as ObjectsCounterDescriptor;
                if (descriptor != null && descriptor.ConnectionId != connectionId)
                {
                    //take another counter
                    var runMappedObjectsCounter2 = runSummary.MappingRunCounters.ObjectsUnmappedInThisRun1;
                    var descriptor2 = runMappedObjectsCounter2.InternalCounter.Descriptor as ObjectsCounterDescriptor;
                    if (descriptor2 != null && descriptor2.ConnectionId == connectionId)
                    {
                        runMappedObjectsCounter = runMappedObjectsCounter2;
                    }
                }
            }

            // The chosen counter, filter and start result go to the same helper as the
            // mapped-in-this-run overloads.
            return GetCounterResultsAsMappingOperationResults(runMappedObjectsCounter, filter, qcMappingOperationResultToStart);
		}


        /// <summary>
        /// Rejects a null entry before any query; connectionId and filter are passed through, and
        /// no counter is consulted.
        /// </summary>
        public IEnumerable<SystemEntry> GetDuplicates(Guid connectionId, SystemEntry systemEntry, QcEntryFilter filter)
        {
            if (systemEntry == null)
            {   
                throw new ArgumentNullException("systemEntry");
            }
            return syncHistory.GetDuplicateAnchorEntries(runSummary.RunId, systemEntry, connectionId, filter);
        }

        /// <summary>
        /// Applies the same null check, then asks the manager for objects related to the entry in
        /// this run for that connection.
        /// </summary>
        public IEnumerable<SystemEntry> GetRelatedObjects(Guid connectionId, SystemEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }
            return syncHistory.GetRealedObjects(runSummary.RunId, connectionId, entry);
        }

        /// <summary>
        /// Shared by the six per-connection methods; turns a counter into the system entries it
        /// recorded for this run.
        /// </summary>
        private IEnumerable<SystemEntry> GetCounterResultsAsSystemEntry(QcCounter counter, QcEntryFilter filter)
        {
            if (counter == null || counter.InternalCounter == null)
            {
                // Callers get an empty sequence rather than null when the counter or its internal
                // counter is missing.
                return EmptyArray<SystemEntry>.Instance;
            }
            // If the descriptor is not an ObjectsCounterDescriptor, the as cast passes null to the
            // manager.
            return
                syncHistory.GetCounterResultsAsSystemEntry(runSummary.RunId, 
                    counter.InternalCounter.Descriptor as ObjectsCounterDescriptor, filter);
        }

        /// <summary>
        /// Same guard and cast as above, returning mapped object pairs for the mapping-pair
        /// methods.
        /// </summary>
        private IEnumerable<QcMappedObjectsPair> GetCounterResultsAsMappingOperations(QcCounter counter, QcMappedObjectsPairFilter filter)
        {
            if (counter == null || counter.InternalCounter == null)
            {
                return EmptyArray<QcMappedObjectsPair>.Instance;
            }
            return
                syncHistory.GetCounterResultsAsMappingOperations(runSummary.RunId,
                    counter.InternalCounter.Descriptor as ObjectsCounterDescriptor, filter);
        }

        /// <summary>
        /// Same guard and cast again; it also forwards the start result used by the in-this-run
        /// methods.
        /// </summary>
        private IEnumerable<QcMappingOperationResult> GetCounterResultsAsMappingOperationResults(QcCounter counter, QcMappedObjectsPairFilter filter, QcMappingOperationResult qcMappingOperationResultToStart)
        {
            if (counter == null || counter.InternalCounter == null)
            {
                return EmptyArray<QcMappingOperationResult>.Instance;
            }
            return
                syncHistory.GetCounterResultsAsMappingOperationResults(runSummary.RunId,
                    counter.InternalCounter.Descriptor as ObjectsCounterDescriptor, filter, qcMappingOperationResultToStart);
        }

		

	}
}
