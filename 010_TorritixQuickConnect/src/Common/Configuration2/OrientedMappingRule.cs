/*
 * Adapts a MappingRule into a list of OrientedMappingCondition by forwarding each list operation
 * to the inner rule. Arguments are unwrapped through InnerCondition, and results are wrapped with
 * the same parent pair. Connection ids and object types come from the parent, so a rule and its
 * conditions share one orientation. A new wrapper is built on every read, so two reads of one
 * index give distinct objects. Contains, IndexOf and Remove therefore compare inner conditions,
 * not wrappers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ServiceModel;

namespace Torritix.QuickConnect.Common.Configuration2
{
	/// <summary>
	/// Mapping rule seen from the side of a linked object types pair.
	/// </summary>
	public class OrientedMappingRule : IList<OrientedMappingCondition>
	{
		private readonly MappingRule innerRule;
		private readonly OrientedLinkedObjectTypesPair parent;

		public OrientedMappingRule(MappingRule innerRule, OrientedLinkedObjectTypesPair parent)
		{
			this.innerRule = innerRule;
			this.parent = parent;
		}

		/// <summary>
		/// Gets encapsulated object.
		/// </summary>
		public MappingRule InnerRule
		{
			get { return innerRule; }
		}

		public Guid Id
		{
			get { return innerRule.Id; }
		}

		public Guid LeftConnectionId
		{
			get { return parent.LeftConnectionId; }
		}

		public Guid RightConnectionId
		{
			get { return parent.RightConnectionId; }
		}

		public string LeftObjectType
		{
			get { return parent.LeftObjectType; }
		}

		public string RightObjectType
		{
			get { return parent.RightObjectType; }
		}

		/// <summary>
		/// Returns true when the inner rule has any container or any filter entry for the left
		/// connection, and false only when both are empty.
		/// </summary>
		public bool IsLeftScopesCustom
		{
			get
			{
				if (InnerRule.Containers[LeftConnectionId].Any())
					return true;
				if (InnerRule.Filter[LeftConnectionId].Any())
					return true;
				return false;
			}
		}

		public bool IsRightScopesCustom
		{
			get
			{
				if (InnerRule.Containers[RightConnectionId].Any())
					return true;
				if (InnerRule.Filter[RightConnectionId].Any())
					return true;
				return false;
			}
		}

		public void MoveCondition(int oldIndex, int newIndex)
		{
			innerRule.MoveCondition(oldIndex, newIndex);
		}

		public void MoveConditionDown(int index)
		{
			innerRule.MoveConditionDown(index);
		}

		public void MoveConditionUp(int index)
		{
			innerRule.MoveConditionUp(index);
		}

		/// <summary>
		/// Moves by the inner condition, so any wrapper around the same condition works here.
		/// </summary>
		public void MoveConditionDown(OrientedMappingCondition condition)
		{
			innerRule.MoveConditionDown(condition.InnerCondition);
		}

		public void MoveConditionUp(OrientedMappingCondition condition)
		{
			innerRule.MoveConditionUp(condition.InnerCondition);
		}

		public OrientedMappingCondition this[Guid mappingConditionId]
		{
			// Each lookup builds a new wrapper around the inner condition, so nothing is cached on
			// this side.
			get { return new OrientedMappingCondition(innerRule[mappingConditionId], parent); }
		}

		public bool Contains(Guid mappingConditionId)
		{
			return innerRule.Contains(mappingConditionId);
		}

		public bool Remove(Guid mappingConditionId)
		{
			return innerRule.Remove(mappingConditionId);
		}

		public int IndexOf(OrientedMappingCondition item)
		{
			return innerRule.IndexOf(item.InnerCondition);
		}

		public void Insert(int index, OrientedMappingCondition item)
		{
			innerRule.Insert(index, item.InnerCondition);
		}

		public void RemoveAt(int index)
		{
			innerRule.RemoveAt(index);
		}

		public OrientedMappingCondition this[int index]
		{
			get { return new OrientedMappingCondition(innerRule[index], parent); }
			// Only the inner condition is stored. A later read rewraps it with this rule's parent,
			// whatever parent the assigned wrapper had.
			set { innerRule[index] = value.InnerCondition; }
		}

		public void Add(OrientedMappingCondition item)
		{
			innerRule.Add(item.InnerCondition);
		}

		public void Clear()
		{
			innerRule.Clear();
		}

		public bool Contains(OrientedMappingCondition item)
		{
			return innerRule.Contains(item.InnerCondition);
		}

		public void CopyTo(OrientedMappingCondition[] array, int arrayIndex)
		{
			// Materialising the wrapped conditions into a List lets List.CopyTo do the bounds and
			// length checks against the target array.
			List<OrientedMappingCondition> conditions = innerRule
				.Select(cond => new OrientedMappingCondition(cond, parent))
				.ToList();
			conditions.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return innerRule.Count; }
		}

		bool ICollection<OrientedMappingCondition>.IsReadOnly
		{
			get { return ((ICollection<MappingCondition>)innerRule).IsReadOnly; }
		}

		public bool Remove(OrientedMappingCondition item)
		{
			return innerRule.Remove(item.InnerCondition);
		}

		public IEnumerator<OrientedMappingCondition> GetEnumerator()
		{
			// Select wraps lazily, so each condition is wrapped only when the enumeration reaches
			// it.
			return innerRule.Select(cond => new OrientedMappingCondition(cond, parent)).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
