/*
 * Wraps a LinkedObjectTypesPair together with two connection ids that fix which side counts as
 * left and which as right, so per-connection values can be read and written as left and right
 * properties. Object types go through the inner pair's ObjectType indexer, keyed by those ids. The
 * mapping rule collection, and every rule or condition created here, is wrapped with this pair as
 * parent, so they all resolve the same orientation.
 */
using System;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;




namespace Torritix.QuickConnect.Common.Configuration2
{
	/// <summary>
	/// Pair of object types.
	/// </summary>
	public class OrientedLinkedObjectTypesPair
	{
		private readonly LinkedObjectTypesPair innerPair;
		private Guid leftConnectionId;
		private Guid rightConnectionId;
		private readonly OrientedMappingRuleCollection mappingRules;
		
		
		public OrientedLinkedObjectTypesPair(LinkedObjectTypesPair innerPair, Guid leftConnectionId, Guid rightConnectionId)
		{
			this.innerPair = innerPair;
			this.leftConnectionId = leftConnectionId;
			this.rightConnectionId = rightConnectionId;
			
			// Built once over the inner pair's MappingRules and forwarding to it, so changes made
			// through this collection reach the inner pair.
			mappingRules = new OrientedMappingRuleCollection(innerPair.MappingRules, this);
		}
		
		public OrientedMappingRule CreateNewMappingRule()
		{
			return new OrientedMappingRule(innerPair.CreateNewMappingRule(), this);
		}
		
		public OrientedMappingCondition CreateNewMappingCondition()
		{
			return new OrientedMappingCondition(innerPair.CreateNewMappingCondition(), this);
		}

		/// <summary>
		/// The unique identifier for the current instance.
		/// </summary>
		public Guid Id
		{
			get { return innerPair.Id; }
		}

		public Guid LinkedConnectionsPairId
		{
			get { return innerPair.LinkedConnectionsPairId; }
		}

		/// <summary>
		/// Gets encapsulated object.
		/// </summary>
		public LinkedObjectTypesPair InnerPair
		{
			get { return innerPair; }
		}

		public Guid LeftConnectionId
		{
			get { return leftConnectionId; }
		}

		public Guid RightConnectionId
		{
			get { return rightConnectionId; }
		}

		public string LeftObjectType
		{
			// Swapping the left and right ids passed to the constructor swaps which inner entry
			// this property and RightObjectType touch.
			get { return innerPair.ObjectType[leftConnectionId]; }
			set { innerPair.ObjectType[leftConnectionId] = value; }
		}

		public string RightObjectType
		{
			get { return innerPair.ObjectType[rightConnectionId]; }
			set { innerPair.ObjectType[rightConnectionId] = value; }
		}

		public OrientedMappingRuleCollection MappingRules
		{
			get { return mappingRules; }
		}
	}
}
