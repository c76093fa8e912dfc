/*
 * Holds a set of attribute names that ignores letter case, using the keys of a dictionary whose
 * null values are never read.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace JalneBex.ConnectorModel
{
	[Serializable]
	public class QcAttributeNameCollection : ICollection<string>
	{
		private Dictionary<string, string> attributeNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public void Add(string name)
		{
			// Assigning through the indexer makes a repeated name harmless: Add("Name") then
			// Add("NAME") leaves Count at 1 and keeps the first spelling. A null name throws
			// ArgumentNullException.
			attributeNames[name] = null;
		}

		public void AddRange(IEnumerable<string> collection)
		{
			foreach (var name in collection)
			{
				Add(name);
			}
		}

		public void Clear()
		{
			attributeNames.Clear();
		}

		public bool Contains(string name)
		{
			return attributeNames.ContainsKey(name);
		}

		public void CopyTo(QcAttributeNameCollection collection)
		{
			foreach (var name in attributeNames.Keys)
				collection.Add(name);
		}

		public void CopyTo(string[] destination, int arrayIndex)
		{
			attributeNames.Keys.CopyTo(destination, arrayIndex);
		}

		public int Count
		{
			get { return attributeNames.Count; }
		}

		public IEnumerator<string> GetEnumerator()
		{
			IEnumerable<string> keys = attributeNames.Keys;
			return keys.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public bool Remove(string name)
		{
			return attributeNames.Remove(name);
		}
	}
}
