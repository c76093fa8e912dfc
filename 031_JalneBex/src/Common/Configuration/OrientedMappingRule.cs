/*
 * Presents a MappingRule, and a collection of them, as lists of direction-aware items bound to one
 * oriented pair. Nothing is stored here apart from the inner object and the pair. Every read
 * builds a new wrapper from the inner item and the pair, and every write or lookup unwraps the
 * argument to its InnerCondition or InnerRule first. Ordering, keys and validation therefore come
 * entirely from the inner rule or collection.
 */
namespace JalneBex.Common.Configuration {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;


	/// <summary>
	/// Same as <see cref="MappingRule"/> class but instead of holding
	/// the mapping conditions per connection-pair that relate to all
	/// direction the mapping conditions are provided per direction.
	/// </summary>
	public class OrientedMappingRule : IList<OrientedMappingCondition>
	{
		/// <summary>
		/// All state lives in innerRule, so several wrappers over the same rule see each other's
		/// changes.
		/// </summary>
		private readonly MappingRule innerRule;
		private readonly OrientedLinkedObjectTypesPair parent;

		public OrientedMappingRule(MappingRule innerRule, OrientedLinkedObjectTypesPair parent)
		{
			this.innerRule = innerRule;
			this.parent = parent;
		}

		/// <summary>
		///   Gets the underlying <see cref="MappingRule" />, capable of
		///   use by the ConnectorModel layer.
		/// </summary>
		/// <value>
		///   The underlying <see cref="MappingRule"/>.
		/// </value>
		public MappingRule InnerRule
		{
			get { return innerRule; }
		}


		public Guid Id { get { return innerRule.Id; } }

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

		public void MoveConditionDown(OrientedMappingCondition condition)
		{
			innerRule.MoveConditionDown(condition.InnerCondition);
		}

		public void MoveConditionUp(OrientedMappingCondition condition)
		{
			innerRule.MoveConditionUp(condition.InnerCondition);
		}

		/// <summary>
		/// Each call creates a new OrientedMappingCondition, so two reads of the same id yield
		/// different wrapper objects over one inner condition.
		/// </summary>
		public OrientedMappingCondition this[Guid mappingConditionId] { get { return new OrientedMappingCondition(innerRule[mappingConditionId], this.parent); } }
		public bool Contains(Guid mappingConditionId) { return innerRule.Contains(mappingConditionId); }

		public bool Remove(Guid mappingConditionId) { return innerRule.Remove(mappingConditionId); }

		/// <summary>
		/// Only the inner condition is looked up, so the wrapper passed in need not be one produced
		/// by this object.
		/// </summary>
		public int IndexOf(OrientedMappingCondition item) { return innerRule.IndexOf(item.InnerCondition); }

		public void Insert(int index, OrientedMappingCondition item) { innerRule.Insert(index, item.InnerCondition); }

		public void RemoveAt(int index) { innerRule.RemoveAt(index); }

		/// <summary>
		/// The setter stores only value.InnerCondition, so the orientation of the wrapper passed in
		/// is not kept.
		/// </summary>
		public OrientedMappingCondition this[int index] { get { return new OrientedMappingCondition(this.innerRule[index], this.parent); } set { this.innerRule[index] = value.InnerCondition; } }

		public void Add(OrientedMappingCondition item) { innerRule.Add(item.InnerCondition); }


		public void Clear() { innerRule.Clear(); }

		public bool Contains(OrientedMappingCondition item) { return innerRule.Contains(item.InnerCondition); }

		/// <summary>
		/// Builds a wrapped list of all conditions first, then copies it, so the array bounds are
		/// checked against the full count.
		/// </summary>
		public void CopyTo(OrientedMappingCondition[] array, int arrayIndex) {
            var list = this.innerRule.Select(cond => new OrientedMappingCondition(cond, parent)).ToList();
            list.CopyTo(array, arrayIndex);
        }

		public int Count { get { return innerRule.Count; } }

		/// <summary>
		/// Explicit implementation that reports the inner rule's read-only state through its
		/// ICollection&lt;MappingCondition&gt; view.
		/// </summary>
		bool ICollection<OrientedMappingCondition>.IsReadOnly { get { return ((ICollection<MappingCondition>)innerRule).IsReadOnly; } }


		public bool Remove(OrientedMappingCondition item) { return innerRule.Remove(item.InnerCondition); }

		/// <summary>
		/// The Select is lazy: wrappers are created one at a time as enumeration advances over
		/// innerRule.
		/// </summary>
		public IEnumerator<OrientedMappingCondition> GetEnumerator() {
			return this.innerRule.Select(cond => new OrientedMappingCondition(cond, this.parent)).GetEnumerator();
		}


		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}




	/// <summary>
	/// Collection-level counterpart of OrientedMappingRule. It wraps each MappingRule with the same
	/// oriented pair, so every rule read from it reports conditions in that orientation.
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


        /// <summary>
        /// Looks the rule up by its Guid key in the inner collection and wraps it in a new
        /// OrientedMappingRule.
        /// </summary>
        public OrientedMappingRule this[Guid mappingRuleId] { get { return new OrientedMappingRule(this.innerCollection[mappingRuleId], this.parent); } }
        public bool Contains(Guid mappingRuleId) { return innerCollection.Contains(mappingRuleId); }

        public bool Remove(Guid mappingRuleId) { return innerCollection.Remove(mappingRuleId); }

        public int IndexOf(OrientedMappingRule item) { return innerCollection.IndexOf(item.InnerRule); }

        public void Insert(int index, OrientedMappingRule item) { innerCollection.Insert(index, item.InnerRule); }

        public void RemoveAt(int index) { innerCollection.RemoveAt(index); }

        public OrientedMappingRule this[int index] { get { return new OrientedMappingRule(this.innerCollection[index], this.parent); } set { this.innerCollection[index] = value.InnerRule; } }

		public void Add(OrientedMappingRule item) { innerCollection.Add(item.InnerRule); }

		public void Clear() { innerCollection.Clear(); }

        public bool Contains(OrientedMappingRule item) { return innerCollection.Contains(item.InnerRule); }

		public void CopyTo(OrientedMappingRule[] array, int arrayIndex) {
			var list = this.innerCollection.Select(rule => new OrientedMappingRule(rule, this.parent)).ToList();
            list.CopyTo(array, arrayIndex);
        }

        public int Count { get { return innerCollection.Count; } }

		bool ICollection<OrientedMappingRule>.IsReadOnly { get { return ((ICollection<MappingRule>)innerCollection).IsReadOnly; } }

        public bool Remove(OrientedMappingRule item) { return innerCollection.Remove(item.InnerRule); }

		/// <summary>
		/// Lazily wraps each inner rule during enumeration, so the sequence follows
		/// innerCollection's order.
		/// </summary>
		public IEnumerator<OrientedMappingRule> GetEnumerator() { return this.innerCollection.Select(
			rule => new OrientedMappingRule(rule, this.parent)).GetEnumerator(); }


		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}
}
