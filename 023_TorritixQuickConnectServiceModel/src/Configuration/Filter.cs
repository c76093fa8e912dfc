using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel {
	using System;
	using System.Collections.Generic;
	using System.Xml;
	using NLog;

	/// <summary>
	/// Represents a filter, which is used to filter objects from the connected directories.
	/// <seealso cref="SubFilter" />
	/// </summary>
	public class Filter : ConfigurationObject<Filter>, IList<SubFilter> {
		#region Xml elements
		private const string filterTag = "filter"; 
		private const string includeAnchorTag = "includeAnchor";
		private const string excludeAnchorTag = "excludeAnchor";
		private const string anchorAttributeName = "anchor";
		#endregion

		#region IList<SubFilter> Members

		/// <summary>
		/// All list members forward here, so this collection's checks apply to Add, Insert and the
		/// indexer setter alike.
		/// </summary>
		private readonly IList<SubFilter> subFilters = new ConfigurationObjectsCollection<SubFilter>();
		private readonly HashSet<Guid> explIncludeAnchors = new HashSet<Guid>();
		private readonly HashSet<Guid> explExcludeAnchors = new HashSet<Guid>();

		/// <summary>
		/// Anchors of objects that pass the filter whatever its sub filters say.
		/// </summary>
		public ICollection<Guid> ExplIncludeAnchors {
			get { return explIncludeAnchors; }
		}

		/// <summary>
		/// Anchors of objects that never pass the filter; exclusion wins over inclusion.
		/// </summary>
		public ICollection<Guid> ExplExcludeAnchors {
			get { return explExcludeAnchors; }
		}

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
		/// Appends to the existing sub filters and never clears them, so reading into a filled
		/// Filter keeps the old entries as well. Unknown elements are only logged.
		/// </summary>
		public override void ReadXml(System.Xml.XmlReader reader) {
			while (reader.Read()) {
				if (reader.NodeType == XmlNodeType.Element) {
					switch (reader.Name) {
						case filterTag:
							// An empty filter element yields zero sub filters.
							if (!reader.IsEmptyElement) {
								reader.Read();
								// Each CreateFromReader call has to leave the reader after its
								// element, or this loop never reaches the end tag.
								while (reader.IsStartElement()) {
									if (reader.Name == includeAnchorTag || reader.Name == excludeAnchorTag) {
										var anchors = reader.Name == includeAnchorTag ? explIncludeAnchors : explExcludeAnchors;
										anchors.Add(new Guid(reader.GetAttribute(anchorAttributeName)));
										reader.Skip();
									}
									else {
										subFilters.Add(XmlTools.CreateFromReader<SubFilter>(reader));
									}
								}
							}
							break;
						default:
							log.Warn("XmlNode '{0}' is unknown!", reader.Name);
							break;
					}
				}
			}
		}

		public override void WriteXml(System.Xml.XmlWriter writer) {
			writer.WriteStartElement(filterTag);
			foreach (SubFilter subFilter in subFilters) {
				subFilter.WriteXml(writer);
			}
			foreach (Guid anchor in explIncludeAnchors) {
				writer.WriteStartElement(includeAnchorTag);
				writer.WriteAttributeString(anchorAttributeName, anchor.ToString("B"));
				writer.WriteEndElement();
			}
			foreach (Guid anchor in explExcludeAnchors) {
				writer.WriteStartElement(excludeAnchorTag);
				writer.WriteAttributeString(anchorAttributeName, anchor.ToString("B"));
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		#endregion

		private static readonly Logger log = LogManager.GetCurrentClassLogger();
	}
}
