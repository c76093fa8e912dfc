/*
 * Wraps a LinkedObjectTypesPair and reads it from the side of two connection ids. The Left and
 * Right object type properties index the inner pair's per-connection ObjectType by the left or
 * right id, so writes land in the shared inner pair. New rules and conditions are built by the
 * inner pair and then wrapped with this object as parent, so they can resolve left and right too.
 */
using System;

namespace JalneBex.Common.Configuration
{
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
			// Built once from the inner pair's MappingRules, with this object as parent, so every
			// rule in it uses these ids.
			this.mappingRules = new OrientedMappingRuleCollection(innerPair.MappingRules, this);
		}

		public OrientedMappingRule CreateNewMappingRule()
		{
			return new OrientedMappingRule(this.innerPair.CreateNewMappingRule(), this);
		}

		public OrientedMappingCondition CreateNewMappingCondition()
		{
			return new OrientedMappingCondition(this.innerPair.CreateNewMappingCondition(), this);
		}

		public Guid Id
		{
			get
			{
				return this.innerPair.Id;
			}
		}

		public Guid LinkedConnectionsPairId
		{
			get
			{
				return this.innerPair.LinkedConnectionsPairId;
			}
		}

		public LinkedObjectTypesPair InnerPair
		{
			get { return innerPair; }
		}

		public Guid LeftConnectionId
		{
			get
			{
				return this.leftConnectionId;
			}
		}

		public Guid RightConnectionId
		{
			get
			{
				return this.rightConnectionId;
			}
		}

		public string LeftObjectType
		{
			get
			{
				// For example, with left id A and right id B, this reads ObjectType[A]; a second
				// wrapper built with B and A reads the same value as its RightObjectType.
				return this.innerPair.ObjectType[this.leftConnectionId];
			}
			set
			{
				this.innerPair.ObjectType[this.leftConnectionId] = value;
			}
		}

		public string RightObjectType
		{
			get
			{
				return this.innerPair.ObjectType[this.rightConnectionId];
			}
			set
			{
				this.innerPair.ObjectType[this.rightConnectionId] = value;
			}
		}

		public OrientedMappingRuleCollection MappingRules
		{
			get
			{
				return mappingRules;
			}
		}
	}
}
