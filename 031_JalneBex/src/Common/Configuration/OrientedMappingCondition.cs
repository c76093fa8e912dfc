/*
 * Shows a MappingCondition as left and right value rules. Each access looks up the inner
 * condition's ValueRule by the parent pair's connection ids, so the result always matches the
 * parent's orientation.
 */
using System;

namespace JalneBex.Common.Configuration
{
	public class OrientedMappingCondition
	{
		private readonly MappingCondition innerCondition;
		private readonly OrientedLinkedObjectTypesPair parent;

		public OrientedMappingCondition(MappingCondition innerCondition, OrientedLinkedObjectTypesPair parent)
		{
			this.innerCondition = innerCondition;
			this.parent = parent;
		}

		public Guid Id
		{
			get
			{
				return this.innerCondition.Id;
			}
		}

		public MappingCondition InnerCondition
		{
			get { return innerCondition; }
		}

		public ValueGenerationRule LeftValueRule
		{
			get
			{
				return this.innerCondition.ValueRule[parent.LeftConnectionId];
			}
			set
			{
				// Writes into the inner condition, so other wrappers of the same condition see the
				// change.
				this.innerCondition.ValueRule[parent.LeftConnectionId] = value;
			}
		}

		public ValueGenerationRule RightValueRule
		{
			get
			{
				return this.innerCondition.ValueRule[parent.RightConnectionId];
			}
			set
			{
				this.innerCondition.ValueRule[parent.RightConnectionId] = value;
			}
		}
	}
}
