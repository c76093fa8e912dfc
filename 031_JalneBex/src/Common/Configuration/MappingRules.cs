/*
 * Models a mapping rule as a collection of conditions keyed by Guid, plus the condition type
 * itself. Each condition holds one value generation rule per side of its parent pair. A rule
 * accepts a condition only if that condition shares the rule's parent instance and has a rule set
 * for both connection ids. Conditions can be reordered by index, by neighbour swap, or by
 * reference.
 */
namespace JalneBex.Common.Configuration {
	using System;
	using JalneBex.Common.Collections;

	/// <summary>
	/// Represents a mapping rule, which holds several condition objects. They act as OR operators.
	/// </summary>
	public class MappingRule : DenyNullsKeyedCollection<Guid, MappingCondition> {
		private Guid id;
		private readonly LinkedObjectTypesPair parent;
		
		internal MappingRule(LinkedObjectTypesPair parent) : this(parent, Guid.NewGuid()) {}

		/// <summary>
		/// The collection key of each condition is its Id, so lookups and removals by Guid go
		/// through that key.
		/// </summary>
		internal MappingRule(LinkedObjectTypesPair parent, Guid id) : base(condition => condition.Id) {
			this.parent = parent;
			this.id = id;
		}


		public Guid Id {
			get { return id; }
			internal set { id = value; }
		}

		/// <summary>
		/// newIndex counts positions after the removal. For example, with [A,B,C],
		/// MoveCondition(0,2) removes A to give [B,C], then inserts it at 2 to give [B,C,A].
		/// </summary>
		public void MoveCondition(int oldIndex, int newIndex) {
			var item = this[oldIndex];
			RemoveItem(oldIndex);
			InsertItem(newIndex, item);
		}
		
		public void MoveConditionDown(int index) {
			MoveConditionUpDown(index, true);
		}

		public void MoveConditionUp(int index) {
			MoveConditionUpDown(index, false);
		}

		/// <summary>
		/// Swaps the item at index with its neighbour: index+1 when moving down, index-1 when
		/// moving up. Moving up at index 0 or down at the last index reaches a position that is out
		/// of range.
		/// </summary>
		private void MoveConditionUpDown(int index, bool toMoveDown) {
			int tmp = toMoveDown ? 1 : -1;
			var itemToMove = this[index + tmp];
			this[index + tmp] = this[index];
			this[index] = itemToMove;
		}

		/// <summary>
		/// IndexOf gives -1 for a condition not in this rule, which makes the swap use an invalid
		/// position.
		/// </summary>
		private void MoveConditionUpDown(MappingCondition condition, bool toMoveDown) {
			MoveConditionUpDown(IndexOf(condition), toMoveDown);
		}

		public void MoveConditionDown(MappingCondition condition) {
			MoveConditionUpDown(condition, true);
		}

		public void MoveConditionUp(MappingCondition condition) {
			MoveConditionUpDown(condition, false);
		}

		/// <summary>
		/// Runs the base check first. It then requires the condition's parent to be this rule's
		/// parent by reference, and it rejects the condition if either side's rule is null.
		/// </summary>
		protected override void ValidateItem(MappingCondition item) {
			base.ValidateItem(item);
			if (!ReferenceEquals(parent, item.Parent)) {
				throw new ArgumentException("invalid mapping condition", "item.Parent");
			}
			if (item.ValueRule[parent.Connection1Id] == null) {
				throw new ArgumentException("invalid mapping condition", "item.system1Rule");
			}
			if (item.ValueRule[parent.Connection2Id] == null) {
				throw new ArgumentException("invalid mapping condition", "item.system2Rule");
			}
		}

		internal LinkedObjectTypesPair Parent { get { return parent; } }
	}

	/// <summary>
	/// Pairs two value generation rules, one per connection of the parent pair. Callers reach them
	/// only through the connection-id accessor.
	/// </summary>
	public class MappingCondition {
        public interface IValueRuleAccessor
        {
            ValueGenerationRule this[Guid connectionId] { get; set; }
        }
		class ValueRuleAccessor : IValueRuleAccessor
		{
			private readonly MappingCondition parent;

			public ValueRuleAccessor(MappingCondition parent)
			{
				this.parent = parent;
			}

			public ValueGenerationRule this[Guid connectionId]
			{
				get
				{
					// Connection1Id is tested first, so if both connection ids are equal the first
					// rule is always returned. Any other id throws.
					if (Equals(parent.parent.Connection1Id, connectionId))
					{
						return parent.system1Rule;
					}
					else if (Equals(parent.parent.Connection2Id, connectionId))
					{
						return parent.system2Rule;
					}
					throw new ArgumentOutOfRangeException("connectionId");
				}

				set
				{
					// Null is allowed and clears that side. A non-null rule must have an
					// InnerRule.
					if (value != null && value.InnerRule == null)
					{
						throw new ArgumentException("invalid value rule", "value.InnerRule");
					}
					if (Equals(parent.parent.Connection1Id, connectionId))
					{
						parent.system1Rule = value;
					}
					else if (Equals(parent.parent.Connection2Id, connectionId))
					{
						parent.system2Rule = value;
					}
					else
					{
						throw new ArgumentOutOfRangeException("connectionId");
					}
				}
			}
		}

		readonly LinkedObjectTypesPair parent;
		Guid id;
		ValueGenerationRule system1Rule;
		ValueGenerationRule system2Rule;
		private readonly IValueRuleAccessor valueRuleAccessor;


		/// <summary>
		/// Both rules start null here, so MappingRule.ValidateItem rejects this condition until
		/// both sides are set through ValueRule.
		/// </summary>
		internal MappingCondition(LinkedObjectTypesPair parent) : this(parent, null, null) { }

		internal MappingCondition(LinkedObjectTypesPair parent, ValueGenerationRule system1Rule, ValueGenerationRule system2Rule)
			: this(parent, Guid.NewGuid(), system1Rule, system2Rule) { }

		internal MappingCondition(LinkedObjectTypesPair parent, Guid id, ValueGenerationRule system1Rule, ValueGenerationRule system2Rule) {
            this.parent = parent;
            this.id = id;
			// The accessor keeps a reference to this condition, so it reads and writes the live
			// rule fields rather than copies.
			this.valueRuleAccessor = new ValueRuleAccessor(this);
            this.system1Rule = system1Rule;
            this.system2Rule = system2Rule;
        }


		public Guid Id {
			get { return id; }
			internal set { id = value; }
		}

		public IValueRuleAccessor ValueRule { get { return valueRuleAccessor; } }
		
		internal LinkedObjectTypesPair Parent { get { return parent; } }
		
	}
}
