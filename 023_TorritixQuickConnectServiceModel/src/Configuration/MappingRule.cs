using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel {
	using System;

	/// <summary>
	/// Represents a mapping rule, which holds several condition objects. They act as OR operators.
	/// </summary>
	public class MappingRule : ConfigurationObjectsKeyedCollection<Guid, MappingCondition> {
		private Guid id;
		private readonly LinkedObjectTypesPair parent;
		
		internal MappingRule(LinkedObjectTypesPair parent) : this(parent, Guid.NewGuid()) {}

		/// <summary>
		/// Conditions are indexed by their Id through this key selector, which is what this[Guid],
		/// Contains(Guid) and Remove(Guid) use.
		/// </summary>
		internal MappingRule(LinkedObjectTypesPair parent, Guid id) : base(condition => condition.Id) {
			this.parent = parent;
			this.id = id;
			this.containers = new ConnectionSides<ContainerNodeCollection>(parent, new ContainerNodeCollection(), new ContainerNodeCollection());
			this.filter = new ConnectionSides<Filter>(parent, new Filter(), new Filter());
		}

		private readonly ConnectionSides<ContainerNodeCollection> containers;
		private readonly ConnectionSides<Filter> filter;

		/// <summary>
		/// The containers whose objects the rule maps, per connection of the pair.
		/// </summary>
		public ConnectionSides<ContainerNodeCollection> Containers {
			get { return containers; }
		}

		/// <summary>
		/// The filter the objects the rule maps must pass, per connection of the pair.
		/// </summary>
		public ConnectionSides<Filter> Filter {
			get { return filter; }
		}


		public Guid Id {
			get { return id; }
			internal set { id = value; }
		}

		/// <summary>
		/// newIndex counts positions after the removal. With [A,B,C], MoveCondition(0,2) removes A
		/// to give [B,C], then inserts it at 2 to give [B,C,A].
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
		/// Swaps the item with its neighbour. Moving the last item down or item 0 up fails on the
		/// first read, before any slot is written.
		/// </summary>
		private void MoveConditionUpDown(int index, bool toMoveDown) {
			int tmp = toMoveDown ? 1 : -1;
			var itemToMove = this[index + tmp];
			this[index + tmp] = this[index];
			this[index] = itemToMove;
		}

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
		/// A condition is accepted only if it has the same LinkedObjectTypesPair instance, by
		/// reference, and a non-null value rule for both connections. A condition built with the
		/// parent-only constructor is rejected until both sides are set.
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
	/// One value for each of the two connections of a linked object types pair, found by the
	/// connection's id; any other id throws.
	/// </summary>
	public sealed class ConnectionSides<T> {
		private readonly LinkedObjectTypesPair parent;
		private readonly T side1;
		private readonly T side2;

		internal ConnectionSides(LinkedObjectTypesPair parent, T side1, T side2) {
			this.parent = parent;
			this.side1 = side1;
			this.side2 = side2;
		}

		public T this[Guid connectionId] {
			get {
				if (Equals(parent.Connection1Id, connectionId))
					return side1;
				if (Equals(parent.Connection2Id, connectionId))
					return side2;
				throw new ArgumentOutOfRangeException("connectionId");
			}
		}
	}
}
