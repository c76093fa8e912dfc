/*
 * Collection that rejects null items: every insert or replace, and each item of a list given to
 * the constructor, goes through ValidateItem, which subclasses may override to add their own
 * checks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.ServiceModel
{
	public class ConfigurationObjectsCollection <T> : Collection<T>
	{
		public ConfigurationObjectsCollection()
			: base()
		{ }

		public ConfigurationObjectsCollection(IList<T> list)
			: base(list)
		{
			// The base wraps the list before this loop runs, so a null anywhere in it makes the
			// constructor throw.
			foreach (T item in list)
			{
				ValidateItem(item);
			}
		}

		protected override void InsertItem(int index, T item)
		{
			ValidateItem(item);
			base.InsertItem(index, item);
		}

		protected override void SetItem(int index, T item)
		{
			ValidateItem(item);
			base.SetItem(index, item);
		}

		protected virtual void ValidateItem(T item)
		{
			if (item == null) throw new ArgumentNullException("item");
		}
	}
}
