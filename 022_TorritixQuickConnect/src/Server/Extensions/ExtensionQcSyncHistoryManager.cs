/*
 * Answers sync-history queries for the ServiceModel layer by delegating to one
 * ExtensionSyncHistory instance, created with the manager. Each query follows the same path: Qc
 * filters are turned into internal filter arrays, the internal query runs, and the returned
 * records are mapped to Qc objects through Converters1, Converters2 or QcOperationFactory. Filter
 * conversion is centralised in the private GetPropertyFilters and GetOperationPropertyFilters
 * overloads, which return an EmptyArray instance for null input instead of building a list.
 * Sequence results are mapped with LINQ Select, so conversion happens as the caller enumerates.
 * Details providers receive this manager and query it later themselves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Torritix.QuickConnect.ServiceModel;
using static Torritix.QuickConnect.ServiceModel.Converters1;
using static Torritix.QuickConnect.ServiceModel.Converters2;

namespace Torritix.QuickConnect.Server.Extensions
{
    /// <summary>
    ///     Связывает объекты Torritix.QuickConnect.ServiceModel с историей синхронизации
    /// </summary>
    internal class ExtensionQcSyncHistoryManager : QcSyncHistoryManager
    {
        /// <summary>
        /// This is the sole data source for every query here. Each manager owns its own instance,
        /// created in the constructor.
        /// </summary>
        private readonly ExtensionSyncHistory extensionSyncHistory;

        internal ExtensionQcSyncHistoryManager()
        {
            this.extensionSyncHistory = new ExtensionSyncHistory();
        }

        /// <summary>
        /// Fetches the internal run record and converts it in one step. The fetched value is passed
        /// to the converter without a null check.
        /// </summary>
        public override QcWorkflowRunSummary GetWorkflowRunSummary( long workflowRunId )
        {
            var workflowRunSummary = this.extensionSyncHistory.GetWorkflowRun( workflowRunId );
            var qcWorkflowRunSummary = Converters1.ConverterForSyncHistoryObjects.Convert( workflowRunSummary );
            return qcWorkflowRunSummary;
        }

        public override QcMappingRunSummary GetMappingRunSummary( long mappingRunId )
        {
            var mappingRunSummary = this.extensionSyncHistory.GetMappingRun( mappingRunId );
            var qcMappingRunSummary = Converters1.ConverterForSyncHistoryObjects.Convert( mappingRunSummary );
            return qcMappingRunSummary;
        }

        /// <summary>
        /// The Qc filter is converted before querying, and the query used is
        /// GetFinishedMappingRunsByFilter. Each record is converted through the method group as the
        /// result is enumerated.
        /// </summary>
        public override IEnumerable<QcMappingRunSummary> GetMappingRunSummaries( QcMappingSyncHistoryQueryFilter qcFilter )
        {
            MappingSyncHistoryQueryFilter filter = Converters2.ConverterForSyncHistoryFilters.Convert( qcFilter );
            return this.extensionSyncHistory.GetFinishedMappingRunsByFilter( filter ).Select( Converters1.ConverterForSyncHistoryObjects.Convert );
        }

        public override IEnumerable<QcWorkflowRunSummary> GetWorkflowRunSummaries( QcWorkflowSyncHistoryQueryFilter qcFilter )
        {
            WorkflowSyncHistoryQueryFilter filter = Converters2.ConverterForSyncHistoryFilters.Convert( qcFilter );
            return this.extensionSyncHistory.GetFinishedWorkflowRunsByFilter( filter ).Select( Converters1.ConverterForSyncHistoryObjects.Convert );
        }

        /// <summary>
        /// A workflow run is identified by its id alone here. Step summaries for the run are
        /// converted lazily through Select.
        /// </summary>
        public override IEnumerable<QcWorkflowStepRunSummary> GetWorkflowStepRunSummaries( long workflowRunId )
        {
            return this.extensionSyncHistory.GetWorkflowStepRuns( workflowRunId ).Select( Converters1.ConverterForSyncHistoryObjects.Convert );
        }

        /// <summary>
        /// Only RunId is taken from the summary, so a null runSummary throws
        /// NullReferenceException.
        /// </summary>
        public override IEnumerable<QcWorkflowStepRunSummary> GetWorkflowStepRunSummaries( QcWorkflowRunSummary runSummary )
        {
            return this.GetWorkflowStepRunSummaries( runSummary.RunId );
        }

        /// <summary>
        /// No query runs here. The provider is handed this manager and the summary so it can fetch
        /// step details through this manager later.
        /// </summary>
        public override QcWorkflowStepRunDetailsProvider GetWorkflowStepRunDetails( QcWorkflowStepRunSummary runSummary )
        {
            return new QcWorkflowStepRunDetailsProvider( this, runSummary );
        }
        public override QcMappingRunDetailsProvider GetMappingRunDetails( QcMappingRunSummary runSummary )
        {
            return new QcMappingRunDetailsProvider( this, runSummary );
        }

        /// <summary>
        /// The public entry point forwards to the filter-only internal overload of
        /// GetCounterResultsAsOperationResults.
        /// </summary>
        public override IEnumerable<QcOperationResult> GetOperationResults( QcOperationResultsFilter qcOperationResultsFilter )
        {
            return this.GetCounterResultsAsOperationResults( qcOperationResultsFilter );
        }

        #region Returning data in format of ServiceModel.Converters

        /// <summary>
        /// An empty attributeName is rejected with ArgumentNullException just like a null one. The
        /// query takes the wrapped InternalOperation, and each returned item is wrapped in a new
        /// QcReferenceAttributeOperation.
        /// </summary>
        public override IEnumerable<QcReferenceAttributeOperation> GetOperationsForTgtReferenceAttributeValues( QcOperation rootOperation, string attributeName, QcEntryFilter filter )
        {
            if ( rootOperation == null )
            {
                throw new ArgumentNullException( "rootOperation" );
            }
            if ( string.IsNullOrEmpty( attributeName ) )
            {
                throw new ArgumentNullException( "attributeName" );
            }
            var propertyFilters = this.GetPropertyFilters( filter );
            return this.extensionSyncHistory.GetReferenceOperationValues( rootOperation.InternalOperation, attributeName, propertyFilters )
                                               .Select( o => new QcReferenceAttributeOperation( o ) );
        }

        /// <summary>
        /// Workflow step data is addressed by the pair of run id and step run id, while the mapping
        /// overload below uses a single mapping run id. Cast&lt;SystemEntry&gt; throws
        /// InvalidCastException during enumeration if an item is not a SystemEntry.
        /// </summary>
        internal override IEnumerable<SystemEntry> GetCounterResultsAsSystemEntry( long workflowRunId, long workflowStepRunId, ObjectsCounterDescriptor counterDescriptor, QcEntryFilter filter )
        {
            var propertyFilters = this.GetPropertyFilters( filter );
            return this.extensionSyncHistory.GetCounterResults( workflowRunId, workflowStepRunId, counterDescriptor, propertyFilters ).Enumerable.Cast<SystemEntry>();
        }

        internal override IEnumerable<SystemEntry> GetCounterResultsAsSystemEntry( long mappingRunId, ObjectsCounterDescriptor counterDescriptor, QcEntryFilter filter )
        {
            var propertyFilters = this.GetPropertyFilters( filter );
            return this.extensionSyncHistory.GetCounterResults( mappingRunId, counterDescriptor, propertyFilters ).Enumerable.Cast<SystemEntry>();
        }

        /// <summary>
        /// Only the ObjectFilter inside the pair filter affects the query, through the
        /// QcMappedObjectsPairFilter overload of GetPropertyFilters.
        /// </summary>
        internal override IEnumerable<QcMappedObjectsPair> GetCounterResultsAsMappingOperations( long workflowRunId, long workflowStepRunId, ObjectsCounterDescriptor counterDescriptor, QcMappedObjectsPairFilter filter )
        {
            var propertyFilters = this.GetPropertyFilters( filter );
            return this.extensionSyncHistory.GetCounterResults( workflowRunId, workflowStepRunId, counterDescriptor, propertyFilters ).Enumerable.Cast<IMappingOperation>()
                                               .Select( QcOperationFactory.CreateMappedObjectsPair );
        }

        internal override IEnumerable<QcMappedObjectsPair> GetCounterResultsAsMappingOperations( long mappingRunId, ObjectsCounterDescriptor counterDescriptor, QcMappedObjectsPairFilter filter )
        {
            var propertyFilters = this.GetPropertyFilters( filter );
            return this.extensionSyncHistory.GetCounterResults( mappingRunId, counterDescriptor, propertyFilters ).Enumerable.Cast<IMappingOperation>()
                                               .Select( QcOperationFactory.CreateMappedObjectsPair );
        }

        /// <summary>
        /// The start marker is optional; the null-conditional yields a null internal result when no
        /// marker is given. The two null arguments fill the positions that precede the start marker
        /// in this GetCounterResults call.
        /// </summary>
        internal override IEnumerable<QcMappingOperationResult> GetCounterResultsAsMappingOperationResults( long workflowRunId, long workflowStepRunId, ObjectsCounterDescriptor counterDescriptor, QcMappedObjectsPairFilter filter, QcMappingOperationResult qcMappingOperationResultToStart = null )
        {
            var propertyFilters = this.GetPropertyFilters( filter );
            var internalResultToStart = qcMappingOperationResultToStart?.InternalOperationResult;
            return this.extensionSyncHistory.GetCounterResults( workflowRunId, workflowStepRunId, counterDescriptor, propertyFilters, null, null, internalResultToStart ).Enumerable.Cast<IMappingOperationResult>()
                       .Select( QcOperationFactory.CreateMappingOperationResult );
        }

        /// <summary>
        /// The mapping-run call takes the start marker directly after the filters, with no null
        /// placeholders.
        /// </summary>
        internal override IEnumerable<QcMappingOperationResult> GetCounterResultsAsMappingOperationResults( long mappingRunId, ObjectsCounterDescriptor counterDescriptor, QcMappedObjectsPairFilter filter, QcMappingOperationResult qcMappingOperationResultToStart = null )
        {
            var propertyFilters = this.GetPropertyFilters( filter );
            var internalResultToStart = qcMappingOperationResultToStart?.InternalOperationResult;
            return this.extensionSyncHistory.GetCounterResults( mappingRunId, counterDescriptor, propertyFilters, internalResultToStart ).Enumerable.Cast<IMappingOperationResult>()
                       .Select( QcOperationFactory.CreateMappingOperationResult );
        }

        /// <summary>
        /// Operation filters carry a side tag, so they come from GetOperationPropertyFilters rather
        /// than GetPropertyFilters.
        /// </summary>
        internal override IEnumerable<QcOperation> GetCounterResultsAsOperations( long workflowRunId, long workflowStepRunId, OperationsCounterDescriptor counterDescriptor, QcOperationsFilter qcOperationsFilter )
        {
            var propertyFilters = this.GetOperationPropertyFilters( qcOperationsFilter );
            return this.extensionSyncHistory.GetCounterResults( workflowRunId, workflowStepRunId, counterDescriptor, propertyFilters ).Enumerable.Cast<IOperation>()
                       .Select( QcOperationFactory.CreateOperation );
        }

        /// <summary>
        /// Here the start marker is already an internal IOperationResult and is passed through
        /// unwrapped.
        /// </summary>
        internal override IEnumerable<QcOperationResult> GetCounterResultsAsOperationResults( long workflowRunId, long workflowStepRunId, OperationsCounterDescriptor counterDescriptor, QcOperationsFilter qcOperationsFilter, IOperationResult operationResultToStart )
        {
            var propertyFilters = this.GetOperationPropertyFilters( qcOperationsFilter );
            return this.extensionSyncHistory.GetCounterResults( workflowRunId, workflowStepRunId, counterDescriptor, propertyFilters, null, null, operationResultToStart ).Enumerable.Cast<IOperationResult>()
                       .Select( QcOperationFactory.CreateOperationResult );
        }

        /// <summary>
        /// Every criterion defaults to null, so a null filter sends all-null criteria to the query.
        /// The property filters handle a null filter on their own.
        /// </summary>
        internal override IEnumerable<QcOperationResult> GetCounterResultsAsOperationResults( QcOperationResultsFilter qcOperationResultsFilter )
        {
            string serviceName = null;
            Guid? srcConnId = null;
            Guid? dstConnId = null;
            string srcObjectType = null;
            string dstObjectType = null;
            DateTime? timeFrom = null;
            DateTime? timeUpto = null;
            if ( qcOperationResultsFilter != null )
            {
                serviceName = qcOperationResultsFilter.ServiceName;
                srcConnId = qcOperationResultsFilter.SourceConnectionId;
                dstConnId = qcOperationResultsFilter.TargetConnectionId;
                srcObjectType = qcOperationResultsFilter.SourceObjectType;
                dstObjectType = qcOperationResultsFilter.TargetObjectType;
                timeFrom = qcOperationResultsFilter.TimeFrom;
                timeUpto = qcOperationResultsFilter.TimeUpto;
            }
            var propertyFilters = this.GetOperationPropertyFilters( qcOperationResultsFilter );
            // GetOperationResults returns a sequence that Select maps directly, with no Enumerable
            // property or Cast step as in the counter queries.
            return this.extensionSyncHistory
                       .GetOperationResults( serviceName, srcConnId, dstConnId, srcObjectType, dstObjectType, timeFrom, timeUpto, propertyFilters )
                       .Select( QcOperationFactory.CreateOperationResult );
        }

        #endregion

        #region Returning internal data formats

        /// <summary>
        /// The internal SystemEntry results are returned without conversion to Qc types.
        /// </summary>
        internal override IEnumerable<SystemEntry> GetDuplicateAnchorEntries( long workflowRunId, long workflowStepRunId, SystemEntry entry, Guid connectionId, QcEntryFilter filter )
        {
            var propertyFilters = this.GetPropertyFilters( filter );
            return this.extensionSyncHistory.GetDuplicateAnchorSourceValues( workflowRunId, workflowStepRunId, entry, connectionId, propertyFilters );
        }
        internal override IEnumerable<SystemEntry> GetDuplicateAnchorEntries( long mappingRunId, SystemEntry entry, Guid connectionId, QcEntryFilter filter )
        {
            var propertyFilters = this.GetPropertyFilters( filter );
            return this.extensionSyncHistory.GetDuplicateAnchorSourceValues( mappingRunId, entry, connectionId, propertyFilters );
        }
        /// <summary>
        /// No property filter is applied. The mapping-run overload addresses data by mapping run
        /// id, and the next overload by run and step run ids.
        /// </summary>
        internal override IEnumerable<SystemEntry> GetRealedObjects( long mappingRunId, Guid connectionId, SystemEntry sourceEntry )
        {
            return this.extensionSyncHistory.GetRelatedObjects( mappingRunId, connectionId, sourceEntry );
        }

        internal override IEnumerable<SystemEntry> GetRealedObjects( long workflowRunId, long workflowStepRunId, Guid connectionId, SystemEntry sourceEntry )
        {
            return this.extensionSyncHistory.GetRelatedObjects( workflowRunId, workflowStepRunId, connectionId, sourceEntry );
        }

        /// <summary>
        /// The internal result is copied into a new QcAttributeNameCollection, so the caller
        /// receives the collection type rather than the internal sequence.
        /// </summary>
        internal override QcAttributeNameCollection GetLoadedReferenceAttributes( long workflowRunId, long workflowStepRunId, Guid connectionId, SystemEntry entry )
        {
            var result = new QcAttributeNameCollection();
            result.AddRange( this.extensionSyncHistory.GetLoadedReferenceAttributes( workflowRunId, workflowStepRunId, connectionId, entry ) );
            return result;
        }

        /// <summary>
        /// The entry and attributeName are validated before any filter conversion. An empty
        /// attributeName is also rejected with ArgumentNullException.
        /// </summary>
        internal override IEnumerable<SystemEntry> GetReferenceAttributeValues( long workflowRunId, long workflowStepRunId, Guid connectionId, SystemEntry entry, string attributeName, QcEntryFilter filter )
        {
            if ( entry == null )
            {
                throw new ArgumentNullException( "entry" );
            }
            if ( string.IsNullOrEmpty( attributeName ) )
            {
                throw new ArgumentNullException( "attributeName" );
            }
            var propertyFilters = this.GetPropertyFilters( filter );
            return this.extensionSyncHistory.GetReferenceAttributeValues( workflowRunId, workflowStepRunId, connectionId, entry, attributeName, propertyFilters );
        }

        internal override IEnumerable<SystemEntry> GetSourceNotMappedReferenceAttributeValues( long workflowRunId, long workflowStepRunId, SystemEntry entry, string attributeName, QcEntryFilter filter )
        {
            var propertyFilters = this.GetPropertyFilters( filter );
            return this.extensionSyncHistory.GetSourceNotMappedReferenceAttributeValues( workflowRunId, workflowStepRunId, entry, attributeName, propertyFilters );
        }

        #endregion

        #region Converting

        /// <summary>
        /// A null pair filter and a pair filter whose ObjectFilter is null both end in an empty
        /// result. For example, a filter with ObjectFilter set to null reaches the QcEntryFilter
        /// overload, which returns the EmptyArray instance.
        /// </summary>
        private PropertyFilter[] GetPropertyFilters( QcMappedObjectsPairFilter filter )
        {
            if ( filter == null )
            {
                return EmptyArray<PropertyFilter>.Instance;
            }
            var filters = this.GetPropertyFilters( filter.ObjectFilter );
            return filters;
        }

        /// <summary>
        /// Non-null filters are converted by ToolsForPropertyFilters. A null filter short-circuits
        /// to the EmptyArray instance.
        /// </summary>
        private PropertyFilter[] GetPropertyFilters( QcEntryFilter filter )
        {
            if ( filter == null )
            {
                return EmptyArray<PropertyFilter>.Instance;
            }
            var filters = ToolsForPropertyFilters.GetPropertyFilters( filter );
            return filters;
        }

        /// <summary>
        /// Unwraps the nested QcOperationsFilter. Both a null outer filter and a null inner filter
        /// return the empty array.
        /// </summary>
        private OperationPropertyFilter[] GetOperationPropertyFilters( QcOperationResultsFilter filter )
        {
            if ( filter == null || filter.QcOperationsFilter == null )
            {
                return EmptyArray<OperationPropertyFilter>.Instance;
            }
            return this.GetOperationPropertyFilters( filter.QcOperationsFilter );
        }

        /// <summary>
        /// Source-side filters are added first, then target-side ones, each tagged with its
        /// OperationSide. For example, a SrcFilter yielding 2 property filters and a DstFilter
        /// yielding 1 gives an array of 3: two SourceObject entries followed by one TargetObject
        /// entry. With DstFilter null, only the two SourceObject entries remain.
        /// </summary>
        private OperationPropertyFilter[] GetOperationPropertyFilters( QcOperationsFilter filter )
        {
            if ( filter == null )
            {
                return EmptyArray<OperationPropertyFilter>.Instance;
            }
            var result = new List<OperationPropertyFilter>();

            var entryFilter = filter.SrcFilter;
            OperationSide filteredSide = OperationSide.SourceObject;
            FillOperationPropertyFilterList( entryFilter, filteredSide, result );

            entryFilter = filter.DstFilter;
            filteredSide = OperationSide.TargetObject;
            FillOperationPropertyFilterList( entryFilter, filteredSide, result );

            var resultArray = result.ToArray();
            return resultArray;
        }

        /// <summary>
        /// Appends one OperationPropertyFilter per converted property filter, all carrying the same
        /// side. Because the null entryFilter check comes first, a null listToFill only throws when
        /// there is an entry filter to add.
        /// </summary>
        private static void FillOperationPropertyFilterList( QcEntryFilter entryFilter, OperationSide filteredSide, IList<OperationPropertyFilter> listToFill )
        {
            if ( entryFilter == null )
            {
                return;
            }
            if ( listToFill == null )
            {
                throw new ArgumentNullException( "listToFill" );
            }
            var propertyFilters = ToolsForPropertyFilters.GetPropertyFilters( entryFilter );
            foreach ( var filter in propertyFilters )
            {
                var operationPropertyFilter = new OperationPropertyFilter( filter, filteredSide );
                listToFill.Add( operationPropertyFilter );
            }
        }

        #endregion
    }
}
