/*
 * Adapts a MappingRuleCollection into a list of OrientedMappingRule by forwarding every operation
 * to the inner collection. Each returned rule is wrapped with the parent pair, so it inherits that
 * pair's left and right connection ids. Arguments are unwrapped through InnerRule, so lookup,
 * removal and indexing act on inner rules, and any wrapper of the same rule matches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ServiceModel;

namespace Torritix.QuickConnect.Common.Configuration2
{
	/// <summary>
	/// Collection of mapping rules seen from the side of a linked object types pair.
	/// </summary>
	public class OrientedMappingRuleCollection : IList<OrientedMappingRule>
	{
		private readonly MappingRuleCollection innerCollection;
		private readonly OrientedLinkedObjectTypesPair parent;

		public OrientedMappingRuleCollection(MappingRuleCollection innerCollection, OrientedLinkedObjectTypesPair parent)
		{
			this.innerCollection = innerCollection;
			this.parent = parent;
		}

		public OrientedMappingRule this[Guid mappingRuleId]
		{
			// A fresh wrapper is built per read. It holds only references to the inner rule and
			// the parent, so keeping it and reading again agree.
			get { return new OrientedMappingRule(innerCollection[mappingRuleId], parent); }
		}

		public bool Contains(Guid mappingRuleId)
		{
			return innerCollection.Contains(mappingRuleId);
		}

		public bool Remove(Guid mappingRuleId)
		{
			return innerCollection.Remove(mappingRuleId);
		}

		public int IndexOf(OrientedMappingRule item)
		{
			return innerCollection.IndexOf(item.InnerRule);
		}

		public void Insert(int index, OrientedMappingRule item)
		{
			innerCollection.Insert(index, item.InnerRule);
		}

		public void RemoveAt(int index)
		{
			innerCollection.RemoveAt(index);
		}

		public OrientedMappingRule this[int index]
		{
			get { return new OrientedMappingRule(innerCollection[index], parent); }
			// Setting stores only the inner rule, so the assigned wrapper's own parent is dropped,
			// and later reads rewrap with this collection's parent.
			set { innerCollection[index] = value.InnerRule; }
		}

		public void Add(OrientedMappingRule item)
		{
			innerCollection.Add(item.InnerRule);
		}

		public void Clear()
		{
			innerCollection.Clear();
		}

		public bool Contains(OrientedMappingRule item)
		{
			return innerCollection.Contains(item.InnerRule);
		}

		public void CopyTo(OrientedMappingRule[] array, int arrayIndex)
		{
			List<OrientedMappingRule> rules = innerCollection
				.Select(rule => new OrientedMappingRule(rule, parent))
				.ToList();
			rules.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return innerCollection.Count; }
		}

		bool ICollection<OrientedMappingRule>.IsReadOnly
		{
			get { return ((ICollection<MappingRule>)innerCollection).IsReadOnly; }
		}

		public bool Remove(OrientedMappingRule item)
		{
			return innerCollection.Remove(item.InnerRule);
		}

		public IEnumerator<OrientedMappingRule> GetEnumerator()
		{
			// Select wraps lazily as the caller enumerates, one new wrapper per rule.
			return innerCollection.Select(rule => new OrientedMappingRule(rule, parent)).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
