/*
 * Holds an ordered list of conditions and converts it to and from XML, as one AND-combined part of
 * a filter. Conditions are stored in a private collection that also rejects conditions without a
 * SourceRule. Reading appends one condition per child of a "subFilter" element. Writing emits that
 * element around each condition's own XML, in list order. Every IList member forwards to the
 * collection, so its checks apply to items added through them.
 */
namespace JalneBex.Common.Configuration {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using NLog;
    using JalneBex.Common.Collections;

    /// <summary>
    /// Represents a sub filter, which is used to create AND connected filters.
    /// <seealso cref="Condition" />
    /// </summary>
    public class SubFilter : ConfigurationObject<SubFilter>, IList<Condition> {
        #region private fields

        #region Xml elements

        private const string subFilterTag = "subFilter";

        #endregion

        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Declared as IList but built as ConditionCollection, so its ValidateItem override governs
        /// what may be stored.
        /// </summary>
        private readonly IList<Condition> conditions = new ConditionCollection();

        /// <summary>
        /// Special collection that hold <see cref="Condition"/> items. 
        /// This collection throw exception when null values are added it it.
        /// </summary>
        private class ConditionCollection : DenyNullsCollection<Condition>
        {
            /// <summary>
            /// Validates the item.
            /// </summary>
            /// <param name="item">The item.</param>
            protected override void ValidateItem(Condition item)
            {
                // The base check runs before SourceRule is read, so its rules are applied first.
                base.ValidateItem(item);
                // A condition with a null SourceRule is refused with an ArgumentException.
                if (item.SourceRule == null)
                {
                    throw new ArgumentException("invalid Condition", "item.SourceRule");
                }
            } 
        }
        #endregion

        #region public methods

        #region serialization methods

        /// <summary>
        /// Like Filter.ReadXml, this reads to the end of the reader and appends to the existing
        /// conditions without clearing them. Every condition it reads must pass
        /// ConditionCollection's validation.
        /// </summary>
        public override void ReadXml(System.Xml.XmlReader reader) {
            while (reader.Read()) {
                if (reader.NodeType == XmlNodeType.Element) {
                    switch (reader.Name) {
                        case subFilterTag:
                            if (!reader.IsEmptyElement) {
                                reader.Read();
                                // Each CreateFromReader call must move the reader past its
                                // condition element, or the loop does not advance.
                                while (reader.IsStartElement()) {
                                    conditions.Add(XmlTools.CreateFromReader<Condition>(reader));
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

        /// <summary>
        /// An empty list still writes an empty subFilter element, which ReadXml reads back as no
        /// conditions.
        /// </summary>
        public override void WriteXml(XmlWriter writer) {
            writer.WriteStartElement(subFilterTag);
            foreach (Condition condition in conditions) {
                condition.WriteXml(writer);
            }
            writer.WriteEndElement();
        }

        #endregion

        #region IList<Condition> Members

        public int IndexOf(Condition item) {
            return conditions.IndexOf(item);
        }

        public void Insert(int index, Condition item) {
            conditions.Insert(index, item);
        }

        public void RemoveAt(int index) {
            conditions.RemoveAt(index);
        }

        public Condition this[int index] {
            get {
                return conditions[index];
            }
            set {
                conditions[index] = value;
            }
        }

        public void Add(Condition item) {
            conditions.Add(item);
        }

        public void Clear() {
            conditions.Clear();
        }

        public bool Contains(Condition item) {
            return conditions.Contains(item);
        }

        public void CopyTo(Condition[] array, int arrayIndex) {
            conditions.CopyTo(array, arrayIndex);
        }

        public int Count {
            get { return conditions.Count; }
        }

        public bool IsReadOnly {
            get { return conditions.IsReadOnly; }
        }

        public bool Remove(Condition item) {
            return conditions.Remove(item);
        }

        public IEnumerator<Condition> GetEnumerator() {
            return conditions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        #endregion

        #endregion
    }
}
