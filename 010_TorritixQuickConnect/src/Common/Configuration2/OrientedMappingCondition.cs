/*
 * Presents a MappingCondition through the orientation of its parent pair. LeftValueRule and
 * RightValueRule map onto the condition's ValueRule entries keyed by the parent's left and right
 * connection ids.
 */
using System;
using Torritix.QuickConnect.ServiceModel;

namespace Torritix.QuickConnect.Common.Configuration2
{
	/// <summary>
	/// Mapping condition seen from the side of a linked object types pair.
	/// </summary>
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
			get { return innerCondition.Id; }
		}

		/// <summary>
		/// Gets encapsulated object.
		/// </summary>
		public MappingCondition InnerCondition
		{
			get { return innerCondition; }
		}

		public ValueGenerationRule LeftValueRule
		{
			// The parent's id is read on every access and the value goes straight to the inner
			// condition, so this wrapper keeps no copy of the value rules.
			get { return innerCondition.ValueRule[parent.LeftConnectionId]; }
			set { innerCondition.ValueRule[parent.LeftConnectionId] = value; }
		}

		public ValueGenerationRule RightValueRule
		{
			get { return innerCondition.ValueRule[parent.RightConnectionId]; }
			set { innerCondition.ValueRule[parent.RightConnectionId] = value; }
		}
	}
}
