/*
 * Holds an ordered list of sub filters and converts it to and from XML. Reading appends one sub
 * filter per child element of a "filter" element. Writing emits that element around each sub
 * filter's own XML, in list order. Every list member forwards to the private backing list, so the
 * order in the list is the order that gets written.
 */
namespace JalneBex.Common.Configuration {
	using System;
	using System.Collections.Generic;
	using System.Xml;
	using NLog;
	using JalneBex.Common.Collections;

	/// <summary>
	/// Represents a filter, which is used to filter objects from the connected directories.
	/// <seealso cref="SubFilter" />
	/// </summary>
	public class Filter : ConfigurationObject<Filter>, IList<SubFilter> {
		#region Xml elements
		private const string filterTag = "filter"; 
		#endregion

		#region IList<SubFilter> Members

		/// <summary>
		/// Backing store for every IList member below, so any checks this collection makes on
		/// stored items also apply to Add, Insert and the indexer setter.
		/// </summary>
		private readonly IList<SubFilter> subFilters = new DenyNullsCollection<SubFilter>();

		public int IndexOf(SubFilter item) {
			return subFilters.IndexOf(item);
		}

		public void Insert(int index, SubFilter item) {
			subFilters.Insert(index, item);
		}

		public void RemoveAt(int index) {
			subFilters.RemoveAt(index);
		}

		public SubFilter this[int index] {
			get {
				return subFilters[index];
			}
			set {
				subFilters[index] = value;
			}
		}

		public void Add(SubFilter item) {
			subFilters.Add(item);
		}

		public void Clear() {
			subFilters.Clear();
		}

		public bool Contains(SubFilter item) {
			return subFilters.Contains(item);
		}

		public void CopyTo(SubFilter[] array, int arrayIndex) {
			subFilters.CopyTo(array, arrayIndex);
		}

		public int Count {
			get { return subFilters.Count; }
		}

		public bool IsReadOnly {
			get { return subFilters.IsReadOnly; }
		}

		public bool Remove(SubFilter item) {
			return subFilters.Remove(item);
		}

		public IEnumerator<SubFilter> GetEnumerator() {
			return subFilters.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		#endregion

		#region IXmlSerializable Members

		/// <summary>
		/// Reads every remaining node of the reader, not just one element. Sub filters are appended
		/// to the list, which is not cleared first.
		/// </summary>
		public override void ReadXml(System.Xml.XmlReader reader) {
			while (reader.Read()) {
				if (reader.NodeType == XmlNodeType.Element) {
					switch (reader.Name) {
						case filterTag:
							// A self-closing filter element has no children, so stepping inside it
							// is skipped and no sub filters are added.
							if (!reader.IsEmptyElement) {
								reader.Read();
								// IsStartElement skips whitespace and comments before testing. The
								// loop ends only if CreateFromReader moves the reader past each
								// child element it consumes.
								while (reader.IsStartElement()) {
									subFilters.Add(XmlTools.CreateFromReader<SubFilter>(reader));
								}
							}
							break;
						default:
							// Each element of an unknown name is logged on its own, including
							// nested ones, because the outer Read loop keeps descending.
							log.Warn("XmlNode '{0}' is unknown!", reader.Name);
							break;
					}
				}
			}
		}

		/// <summary>
		/// An empty list still writes the filter element, which ReadXml handles as an empty
		/// element.
		/// </summary>
		public override void WriteXml(System.Xml.XmlWriter writer) {
			writer.WriteStartElement(filterTag);
			foreach (SubFilter subFilter in subFilters) {
				subFilter.WriteXml(writer);
			}
			writer.WriteEndElement();
		}

		#endregion

		private static readonly Logger log = LogManager.GetCurrentClassLogger();
	}
}
