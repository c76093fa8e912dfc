/*
 * Supplies one ISearchListChannelCreator per kind of search list. Each class stores the ids it is
 * built with and, on each CreateChannel call, forwards them with the caller's filters to one
 * IQcSyncHistory method, returning the Guid that method gives back. Workflow-step classes pass a
 * workflow run id together with a step run id, while mapping-run classes pass a single mapping run
 * id to an overload of the same reader method. The two operation-based creators first wrap every
 * PropertyFilter in an OperationPropertyFilter bound to a stored OperationSide. The reader is not
 * kept but supplied on every call, so the same creator can be called again with another reader or
 * other filters.
 */
namespace Torritix.QuickConnect.UI
{
	using System;

	using Torritix.QuickConnect.ServiceModel.Internal;
	using Torritix.QuickConnect.UnifiedConnectorModel;

	/// <summary>
	/// Captures the counter descriptor and both run ids so the counter's result list can be opened
	/// later with whatever filters are current; the filters reach the reader unchanged.
	/// </summary>
	internal class WorkflowStepRunObjectCounterChannelCreator : ISearchListChannelCreator
	{
		#region Constructor

		public WorkflowStepRunObjectCounterChannelCreator(long workflowRunId, long workflowStepRunId, ObjectsCounterDescriptor counterDescriptor)
		{
			this.workflowRunId = workflowRunId;
			this.workflowStepRunId = workflowStepRunId;
			this.counterDescriptor = counterDescriptor;
		}

		#endregion Constructor

		#region ISearchListChannelCreator Members

		public Guid CreateChannel(IQcSyncHistory syncHistoryReader, PropertyFilter[] filters)
		{
			return syncHistoryReader.CreateCounterResultsChannel(workflowRunId, workflowStepRunId, counterDescriptor, filters);
		}

		#endregion

		#region Private Members

		private readonly long workflowRunId;
		private readonly long workflowStepRunId;
		private readonly ObjectsCounterDescriptor counterDescriptor;

		#endregion Private Members
	}

	/// <summary>
	/// Operation filters must say which side of an operation they apply to, so the side is fixed at
	/// construction and stamped onto every filter passed in.
	/// </summary>
	internal class WorkflowStepRunOperationCounterChannelCreator : ISearchListChannelCreator
	{
		#region Constructor

		public WorkflowStepRunOperationCounterChannelCreator(long workflowRunId, long workflowStepRunId, OperationsCounterDescriptor counterDescriptor, OperationSide filteredSide)
		{
			this.workflowRunId = workflowRunId;
			this.workflowStepRunId = workflowStepRunId;
			this.counterDescriptor = counterDescriptor;
			this.filteredSide = filteredSide;
		}

		#endregion Constructor

		#region ISearchListChannelCreator Members

		public Guid CreateChannel(IQcSyncHistory syncHistoryReader, PropertyFilter[] filters)
		{
			// The wrapped array keeps the length and order of filters, so filters[i] becomes
			// operationFilters[i]; an empty array yields an empty array and the reader is still
			// called, while a null array throws on filters.Length before the reader is reached.
			OperationPropertyFilter[] operationFilters = new OperationPropertyFilter[filters.Length];
			for (int i = 0; i < filters.Length; i++)
			{
				operationFilters[i] = new OperationPropertyFilter(filters[i], this.filteredSide);
			}
			return syncHistoryReader.CreateCounterResultsChannel(workflowRunId, workflowStepRunId, counterDescriptor, operationFilters);
		}

		#endregion

		#region Private Members

		private readonly long workflowRunId;
		private readonly long workflowStepRunId;
		private readonly OperationsCounterDescriptor counterDescriptor;
		private readonly OperationSide filteredSide;

		#endregion Private Members
	}

	/// <summary>
	/// One mapping run id takes the place of the workflow run and step run pair, and the filters
	/// pass through untouched.
	/// </summary>
	internal class MappingRunCounterChannelCreator : ISearchListChannelCreator
	{
		#region Constructor

		public MappingRunCounterChannelCreator(long mappingRunId, ObjectsCounterDescriptor counterDescriptor)
		{
			this.mappingRunId = mappingRunId;
			this.counterDescriptor = counterDescriptor;
		}

		#endregion Constructor

		#region ISearchListChannelCreator Members

		public Guid CreateChannel(IQcSyncHistory syncHistoryReader, PropertyFilter[] filters)
		{
			return syncHistoryReader.CreateCounterResultsChannel(this.mappingRunId, this.counterDescriptor, filters);
		}

		#endregion

		#region Private Members

		private readonly long mappingRunId;
		private readonly ObjectsCounterDescriptor counterDescriptor;

		#endregion Private Members
	}

	/// <summary>
	/// Chooses between forward and back-sync reference values of an attribute on rootOperation by
	/// which side of the operation the stored connection belongs to.
	/// </summary>
	internal class ReferenceOperationValuesChannelCreator : ISearchListChannelCreator
	{
		#region Constructor

		public ReferenceOperationValuesChannelCreator(Guid targetConnectionId, IOperation rootOperation, string refAttributeName)
		{
			this.targetConnectionId = targetConnectionId;
			this.rootOperation = rootOperation;
			this.refAttributeName = refAttributeName;
		}

		#endregion Constructor

		#region ISearchListChannelCreator Members

		public Guid CreateChannel(IQcSyncHistory syncHistoryReader, PropertyFilter[] filters)
		{
			// The target side is tested first, so an operation whose source and target connection
			// ids were equal would get the forward channel. Both ids are read from rootOperation
			// at call time, not at construction.
			if (this.targetConnectionId == this.rootOperation.TargetConnectionId)
				return syncHistoryReader.CreateReferenceOperationValuesChannel(this.rootOperation, this.refAttributeName, filters);
			if (this.targetConnectionId == this.rootOperation.SourceConnectionId)
				return syncHistoryReader.CreateBackSyncReferenceOperationValuesChannel(this.rootOperation, this.refAttributeName, filters);

			// A connection that is neither the operation's target nor its source matches no
			// branch, so the call throws instead of returning a Guid.
			throw new InvalidOperationException();
		}

		#endregion

		#region Private Members

		private readonly IOperation rootOperation;
		private readonly string refAttributeName;
		private readonly Guid targetConnectionId;

		#endregion Private Members
	}

	/// <summary>
	/// The cookie string is handed to the reader as given and is never inspected here.
	/// </summary>
	internal class NestedOperationsChannelCreator : ISearchListChannelCreator
	{
		#region Constructor

		public NestedOperationsChannelCreator(IOperation rootOperation, string cookie, OperationSide filteredSide)
		{
			this.rootOperation = rootOperation;
			this.cookie = cookie;
			this.filteredSide = filteredSide;
		}

		#endregion Constructor

		#region ISearchListChannelCreator Members

		public Guid CreateChannel(IQcSyncHistory syncHistoryReader, PropertyFilter[] filters)
		{
			// Same per-index wrapping as the operation counter creator: each filter is tied to
			// filteredSide before the reader sees it.
			OperationPropertyFilter[] operationFilters = new OperationPropertyFilter[filters.Length];
			for (int i = 0; i < filters.Length; i++)
			{
				operationFilters[i] = new OperationPropertyFilter(filters[i], this.filteredSide);
			}
			return syncHistoryReader.CreateNestedOperationValuesChannel(rootOperation, cookie, operationFilters);
		}

		#endregion

		#region Private Members

		private readonly IOperation rootOperation;
		private readonly string cookie;
		private readonly OperationSide filteredSide;

		#endregion Private Members
	}

    /// <summary>
    /// Forwards both run ids, the source entry and the connection id to the reader's
    /// duplicate-anchor values method for a workflow step run.
    /// </summary>
    internal class WorkflowStepRunDuplicateAnchorSourceChannelCreator : ISearchListChannelCreator
    {
        public WorkflowStepRunDuplicateAnchorSourceChannelCreator(long workflowRunId, long workflowStepRunId, SystemEntry source, Guid connectionId)
        {
            _sourceEntry = source;
            _connectionId = connectionId;
            _workflowRunId = workflowRunId;
            _workflowStepRunId = workflowStepRunId;
        }

        public Guid CreateChannel(IQcSyncHistory syncHistoryReader, PropertyFilter[] filters)
        {
			return syncHistoryReader.CreateDuplicateAnchorSourceValuesChannel(_workflowRunId,_workflowStepRunId, _sourceEntry, _connectionId, filters);
        }

        private SystemEntry _sourceEntry;
        private Guid _connectionId;
		private readonly long _workflowRunId;
		private readonly long _workflowStepRunId;
    }

	/// <summary>
	/// Differs from the workflow-step form only in passing one mapping run id to the reader.
	/// </summary>
	internal class MappingRunDuplicateAnchorSourceChannelCreator : ISearchListChannelCreator
	{
		public MappingRunDuplicateAnchorSourceChannelCreator(long mappingRunId, SystemEntry source, Guid connectionId)
		{
			_sourceEntry = source;
			_connectionId = connectionId;
			_mappingRunId = mappingRunId;
		}

		public Guid CreateChannel(IQcSyncHistory syncHistoryReader, PropertyFilter[] filters)
		{
			return syncHistoryReader.CreateDuplicateAnchorSourceValuesChannel(this._mappingRunId, this._sourceEntry, this._connectionId, filters);
		}

		private SystemEntry _sourceEntry;
		private Guid _connectionId;
		private readonly long _mappingRunId;
	}

	/// <summary>
	/// Opens the reference attribute values of one entry on the given connection within a workflow
	/// step run.
	/// </summary>
	internal class WorkflowStepRunReferenceAttributeValuesChannelCreator : ISearchListChannelCreator
	{
		public WorkflowStepRunReferenceAttributeValuesChannelCreator(long workflowRunId, long workflowStepRunId, Guid connectionId, SystemEntry entry, string refAttributeName)
		{
			this.workflowRunId = workflowRunId;
			this.workflowStepRunId = workflowStepRunId;
			this.connectionId = connectionId;
			this.entry = entry;
			this.refAttributeName = refAttributeName;
		}

		public Guid CreateChannel(IQcSyncHistory syncHistoryReader, PropertyFilter[] filters)
		{			
			return syncHistoryReader.CreateReferenceAttributeValuesChannel(workflowRunId, workflowStepRunId, this.connectionId, this.entry, this.refAttributeName, filters);
		}

		private readonly long workflowRunId;
		private readonly long workflowStepRunId;
		private readonly Guid connectionId;
		private readonly SystemEntry entry;
		private readonly string refAttributeName;
	}
	
	/// <summary>
	/// Same arguments as the workflow-step form, with one mapping run id in place of the two run
	/// ids.
	/// </summary>
	internal class MappingRunReferenceAttributeValuesChannelCreator : ISearchListChannelCreator
	{
		public MappingRunReferenceAttributeValuesChannelCreator(long mappingRunId, Guid connectionId, SystemEntry entry, string refAttributeName)
		{
			this.mappingRunId = mappingRunId;
			this.connectionId = connectionId;
			this.entry = entry;
			this.refAttributeName = refAttributeName;
		}

		public Guid CreateChannel(IQcSyncHistory syncHistoryReader, PropertyFilter[] filters)
		{
			return syncHistoryReader.CreateReferenceAttributeValuesChannel(this.mappingRunId, this.connectionId, this.entry, this.refAttributeName, filters);
		}

		private readonly long mappingRunId;
		private readonly Guid connectionId;
		private readonly SystemEntry entry;
		private readonly string refAttributeName;
	}
}
