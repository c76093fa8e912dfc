/*
 * Holds an ordered list of Condition objects and serializes them as child elements of a single
 * subFilter element. Every IList<Condition> member forwards to a private ConditionCollection, so
 * the public list operations and the XML reader act on the same items. That collection's
 * ValidateItem adds a check that rejects a condition whose SourceRule is null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.ServiceModel
{
    using UnifiedConnectorModel;
    using UnifiedConnectorModel.Internal;

    #region SubFilter
    /// <summary>
    /// Represents a logical grouping of Filters that can be performed on meta-directory objects to determine objects that are within the scope of synchronization for a specific mapping rule.
    /// </summary>
    public class SubFilter : ConfigurationObject<SubFilter>, System.Collections.Generic.IList<Condition>
    {
        #region OperatorFilter.ConditionCollection Collection

        [SuppressMessage("Microsoft.Globalization", "CA1034:NestedTypesShouldNotBeVisible",
            Justification = "It looks the way it should similarly to other items in the QC namespace, e.g. say Mapping.MappingCollection.")]

        private class ConditionCollection : ConfigurationObjectsCollection<Condition>
        {
            /// <summary>
            /// Runs the base checks first, then throws an ArgumentException naming item.SourceRule
            /// when the condition has no source rule.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
            protected override void ValidateItem(Condition item)
            {
                base.ValidateItem(item);
                if (item.SourceRule == null)
                    throw new System.ArgumentException("invalid Condition", "item.SourceRule");

            }
        }

        /// <summary>
        /// Typed as IList&lt;Condition&gt;, so every forwarding member below goes through the
        /// collection's own list implementation.
        /// </summary>
        private readonly IList<Condition> conditions = new ConditionCollection();

        #endregion
        #region Public members

        /// <summary>
        /// Element name used by both ReadXml and WriteXml; the two must agree for a written filter
        /// to read back.
        /// </summary>
        private const string subFilterTag = "subFilter";

        #endregion

        #region ConfigurationObject

        /// <summary>
        /// Overriden ReadXml method for ConfigurationObject
        /// </summary>
        public override void ReadXml(System.Xml.XmlReader reader)
        {
            // Scans all following nodes for a subFilter element; conditions that are read are
            // appended to any already in the list, which is not cleared first.
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                    continue;

                switch (reader.Name)
                {
                    case subFilterTag:
                        // An empty subFilter element, which the writer produces when the list has
                        // no conditions, is read as no conditions and has no child to move to.
                        if (!reader.IsEmptyElement)
                        {
                            // Moves onto the first child; IsStartElement then skips whitespace and
                            // stops at the closing subFilter tag. The loop ends only if
                            // CreateFromReader leaves the reader past each condition element it
                            // consumes.
                            reader.Read();
                            while (reader.IsStartElement())
                                conditions.Add(XmlTools.CreateFromReader<Condition>(reader));
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Overriden WriteXml method for ConfigurationObject
        /// </summary>
        public override void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement(subFilterTag);
            // Each condition writes its own element inside subFilter in list order, which is the
            // order ReadXml adds them back.
            foreach (Condition condition in conditions)
                condition.WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion

        #region IList<Condition> members

        /// <summary>See base class</summary>
        public int IndexOf(Condition item)
        {
            return conditions.IndexOf(item);
        }

        /// <summary>See base class</summary>
        public void Insert(int index, Condition item)
        {
            // Insert and the indexer setter pass items straight to the inner collection, just as
            // Add does.
            conditions.Insert(index, item);
        }

        /// <summary>See base class</summary>
        public void RemoveAt(int index)
        {
            conditions.RemoveAt(index);
        }

        /// <summary>See base class</summary>
        public Condition this[int index]
        {
            get
            {
                return conditions[index];
            }
            set
            {
                conditions[index] = value;
            }
        }

        /// <summary>See base class</summary>
        public void Add(Condition item)
        {
            conditions.Add(item);
        }

        /// <summary>See base class</summary>
        public void Clear()
        {
            conditions.Clear();
        }

        /// <summary>See base class</summary>
        public bool Contains(Condition item)
        {
            return conditions.Contains(item);
        }

        /// <summary>See base class</summary>
        public void CopyTo(Condition[] array, int arrayIndex)
        {
            conditions.CopyTo(array, arrayIndex);
        }

        /// <summary>See base class</summary>
        public int Count { get { return conditions.Count; } }

        /// <summary>See base class</summary>
        public bool IsReadOnly { get { return conditions.IsReadOnly; } }

        /// <summary>See base class</summary>
        public bool Remove(Condition item)
        {
            return conditions.Remove(item);
        }

        /// <summary>See base class</summary>
        public IEnumerator<Condition> GetEnumerator()
        {
            return conditions.GetEnumerator();
        }

        /// <summary>See base class</summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator reuses the generic one, so both walk the same list.
            return GetEnumerator();
        }

        #endregion
    }
    #endregion
}
