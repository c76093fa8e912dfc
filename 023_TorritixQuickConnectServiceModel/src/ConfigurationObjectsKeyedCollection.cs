/*
 * Keyed collection that gets each item's key from a converter delegate supplied at construction;
 * like the unkeyed collection, it rejects null items before the base class computes a key or
 * stores the item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Torritix.QuickConnect.ServiceModel
{
	public class ConfigurationObjectsKeyedCollection<Tkey, Tvalue> : KeyedCollection<Tkey, Tvalue>
	{
		private Converter<Tvalue, Tkey> keyCoverter;

		public ConfigurationObjectsKeyedCollection(Converter<Tvalue, Tkey> keyCoverter, IEqualityComparer<Tkey> comparer)
			: base(comparer)
		{
			this.keyCoverter = keyCoverter;
		}

		public ConfigurationObjectsKeyedCollection(Converter<Tvalue, Tkey> keyCoverter)
			: this(keyCoverter, EqualityComparer<Tkey>.Default)
		{ }

		/// <summary>
		/// The base creates its lookup dictionary only once an item is added, so Dictionary can be
		/// null while the collection is empty; that case returns false and the default value
		/// instead of failing.
		/// </summary>
		public bool TryGetValue(Tkey key, out Tvalue value)
		{
			var dic = Dictionary;
			if (dic == null)
			{
				value = default(Tvalue);
				return false;
			}
			return dic.TryGetValue(key, out value);
		}

		/// <summary>
		/// Items are added one at a time, so a duplicate key makes Add throw partway through and
		/// the items added before it stay in the collection.
		/// </summary>
		public void AddRange(IEnumerable<Tvalue> source)
		{
			foreach (Tvalue item in source)
			{
				Add(item);
			}
		}

		protected override Tkey GetKeyForItem(Tvalue item)
		{
			return keyCoverter(item);
		}

		protected override void InsertItem(int index, Tvalue item)
		{
			ValidateItem(item);
			base.InsertItem(index, item);
		}

		protected override void SetItem(int index, Tvalue item)
		{
			ValidateItem(item);
			base.SetItem(index, item);
		}

		protected virtual void ValidateItem(Tvalue item)
		{
			if (item == null) throw new ArgumentNullException("item");
		}
	}
}
