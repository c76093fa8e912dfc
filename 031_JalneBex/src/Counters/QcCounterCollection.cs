/*
 * Keeps a set of IQcCounter objects and converts it to and from XML, plus extension helpers that
 * classify and merge counters. The base collection receives a converter that takes each counter's
 * Descriptor. WriteXml emits a counters element holding one self-closing counter element per
 * entry, with descriptor fields and counter state as attributes. ReadXml walks the same shape
 * back, rebuilding each descriptor through ReadCounterDescriptor and its two typed readers before
 * adding the counter. The static helpers sort counter types into error and test-mode sets and
 * build merged collections without changing their inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using JalneBex.Common.Collections;
using JalneBex.ServiceModel;

namespace JalneBex.Counters
{
	public class QcCounterCollection : SimpleKeyedCollection<CounterDescriptor, IQcCounter>, IXmlSerializable
	{
		private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Element and attribute names shared by WriteXml and ReadXml; changing one side alone
		/// makes earlier output unreadable.
		/// </summary>
		private const string countersTag = "counters";
		private const string counterTag = "counter";
		private const string typeAttributeName = "type";
		private const string counterTypeAttributeName = "counterType";
		private const string connectionIdAttributeName = "connectionId";
		private const string valueAttributeName = "value";
		private const string isCompletedAttributeName = "isCompleted";
		private const string isResultsAvailableAttributeName = "isResultsAvailable";

		/// <summary>
		/// The type attribute holds the plain class name, for example "ObjectsCounterDescriptor",
		/// so renaming a descriptor class changes the XML format.
		/// </summary>
		private static readonly string objectsCounterDescriptorTypeName = (typeof(ObjectsCounterDescriptor).Name);
		private static readonly string operationsCounterDescriptorTypeName = (typeof(OperationsCounterDescriptor).Name);

		private static Converter<IQcCounter, CounterDescriptor> converter =
			new Converter<IQcCounter, CounterDescriptor>(delegate(IQcCounter counter) { return counter.Descriptor; });

		public QcCounterCollection()
			: base(converter)
		{
		}
		#region IXmlSerializable Members

		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Reads elements up to and including the end tag of the element the reader starts on, so
		/// content after it is left for the caller.
		/// </summary>
		public void ReadXml(System.Xml.XmlReader reader)
		{
			// The start element's depth marks which end tag closes the whole read; the end tag of
			// the nested counters element sits deeper and is passed over.
			int startDepth = reader.Depth;
			// An empty element has no end tag, so the reader is moved past it and nothing is
			// added.
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == startDepth)
				{
					reader.Read();
					break;
				}
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.Name)
					{
						// The counters wrapper carries nothing itself; its children are handled by
						// the next iterations.
						case countersTag:
							break;

                        case counterTag:
                            // The descriptor is read first because it is fixed at construction;
                            // the attributes below are optional and default to 0 and false. For
                            // example <counter type="OperationsCounterDescriptor"
                            // counterType="FailedOperations" value="3" isCompleted="true"
                            // isResultsAvailable="false" /> gives a FailedOperations counter with
                            // Value 3 and IsCompleted true.
                            QcCounter counter = new QcCounter(ReadCounterDescriptor(reader));
                            if (reader.MoveToAttribute(valueAttributeName))
                            {
                                counter.Value = reader.ReadContentAsInt();
                            }
                            if (reader.MoveToAttribute(isCompletedAttributeName))
                            {
                                counter.IsCompleted = reader.ReadContentAsBoolean();
                            }
							if (reader.MoveToAttribute(isResultsAvailableAttributeName))
							{
								counter.IsCounterResultsAvailable = reader.ReadContentAsBoolean();
							}
							// The reader is left on an attribute; the next Read in the loop moves
							// to the node after this counter element.
							Add(counter);
							break;
						default:
							// Unknown elements are logged and ignored, and reading goes on with
							// the next node, so their children are still visited.
							log.Warn("XmlNode '{0}' is unknown!", reader.Name);
							break;
					}
				}

			}
		}

		public void WriteXml(System.Xml.XmlWriter writer)
		{
			// The caller owns the enclosing element; this writes a counters element inside it,
			// which ReadXml treats as a wrapper.
			writer.WriteStartElement(countersTag);
			foreach (IQcCounter counter in this)
			{
				writer.WriteStartElement(counterTag);

				if (counter.Descriptor is ObjectsCounterDescriptor)
				{
					writer.WriteAttributeString(typeAttributeName, objectsCounterDescriptorTypeName);
                    ObjectsCounterDescriptor descriptor = counter.Descriptor as ObjectsCounterDescriptor;
					writer.WriteAttributeString(counterTypeAttributeName, descriptor.CounterType.ToString());
					// The "B" format writes the Guid in braces, a form the Guid(string)
					// constructor in ReadObjectsCounterDescriptor accepts.
					writer.WriteAttributeString(connectionIdAttributeName, descriptor.ConnectionId.ToString("B"));
				}
				else if (counter.Descriptor is OperationsCounterDescriptor)
				{
					writer.WriteAttributeString(typeAttributeName, operationsCounterDescriptorTypeName);
                    OperationsCounterDescriptor descriptor = counter.Descriptor as OperationsCounterDescriptor;
					writer.WriteAttributeString(counterTypeAttributeName, descriptor.CounterType.ToString());
				}
				else
				{
					// Any other descriptor subclass has no XML form, so serialization stops here.
					throw new InvalidOperationException("unknown counter descriptor type");
				}

				// XmlConvert gives culture-independent text such as "3" and "true", which
				// ReadContentAsInt and ReadContentAsBoolean read back.
				writer.WriteAttributeString(valueAttributeName, XmlConvert.ToString(counter.Value));
                writer.WriteAttributeString(isCompletedAttributeName, XmlConvert.ToString(counter.IsCompleted));
				writer.WriteAttributeString(isResultsAvailableAttributeName, XmlConvert.ToString(counter.IsCounterResultsAvailable));
                writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}
		#endregion

        private CounterDescriptor ReadCounterDescriptor(XmlReader reader)
        {
            // The type attribute is required; a missing attribute or a name matching neither
            // subclass throws.
            if (reader.MoveToAttribute(typeAttributeName))
            {
                string descriptorTypeName = reader.ReadContentAsString();
                if (descriptorTypeName == objectsCounterDescriptorTypeName)
                {
                    return ReadObjectsCounterDescriptor(reader);
                }
                if (descriptorTypeName == operationsCounterDescriptorTypeName)
                {
                    return ReadOperationsCounterDescriptor(reader);
                }
            }
            throw new InvalidOperationException("can't read counter descriptor");
        }

        private ObjectsCounterDescriptor ReadObjectsCounterDescriptor(XmlReader reader)
        {
            // Defaults used when an attribute is absent are ImportedObjects and Guid.Empty.
            // Enum.Parse here is case-sensitive and throws on an unknown name.
            QcCounterType counterType = QcCounterType.ImportedObjects;
            Guid connectionId = Guid.Empty;

            if (reader.MoveToAttribute(counterTypeAttributeName))
            {
                string counterTypeName = reader.ReadContentAsString();
                counterType = (QcCounterType)Enum.Parse(typeof(QcCounterType), counterTypeName);
            }

            if (reader.MoveToAttribute(connectionIdAttributeName))
            {
                connectionId = new Guid(reader.ReadContentAsString());
            }

            return new ObjectsCounterDescriptor(counterType, connectionId);
        }

        private OperationsCounterDescriptor ReadOperationsCounterDescriptor(XmlReader reader)
        {
            // Unlike the objects reader, counterType has no default here; without it the read
            // fails.
            if (reader.MoveToAttribute(counterTypeAttributeName))
            {
                string counterTypeName = reader.ReadContentAsString();
                QcCounterType counterType = (QcCounterType)Enum.Parse(typeof(QcCounterType), counterTypeName);
                return new OperationsCounterDescriptor(counterType);
            }
            throw new InvalidOperationException("can't read counter descriptor");
        }
	}

    public static class QcCounterCollectionUtils
    {
        /// <summary>
        /// Lazily yields counters whose type is in the error set, whatever their value.
        /// </summary>
        public static IEnumerable<IQcCounter> ErrorCounters(this QcCounterCollection allCounters)
        {
            return allCounters.Where(IsErrorCounter);
        }

        public static bool HasErrorCounters(this QcCounterCollection allCounters)
        {
            // Only error counters with a positive value count, so a FailedOperations counter at 0
            // leaves the result false.
            return allCounters.Any(delegate(IQcCounter counter) { return IsErrorCounter(counter) && counter.Value > 0; });
        }

        public static bool IsErrorCounter(this IQcCounter counter)
        {
            return IsErrorCounterDescriptor(counter.Descriptor);
        }

        /// <summary>
        /// AmbiguityObjects belongs both to this error set and to the test-mode set below.
        /// </summary>
        public static bool IsErrorCounterDescriptor(this CounterDescriptor counterDescriptor)
        {
            switch (counterDescriptor.CounterType)
            {
                case QcCounterType.FailedOperations:
                case QcCounterType.OperationCreationErrors:
                case QcCounterType.AmbiguityObjects:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsTestModeCounter(this IQcCounter counter)
        {
            return IsTestModeCounterDescriptor(counter.Descriptor);
        }

        public static bool IsTestModeCounterDescriptor(this CounterDescriptor counterDescriptor)
        {
            switch (counterDescriptor.CounterType)
            {
                case QcCounterType.ImportedObjects:
                case QcCounterType.FilteredObjects:
                case QcCounterType.NotMappedObjects:
                case QcCounterType.AmbiguityObjects:
                case QcCounterType.NotMappedAndAmbiguityObjects:
                case QcCounterType.AlreadyMappedObjects:
                case QcCounterType.ObjectsToMap:
                case QcCounterType.ObjectsToUnmap:
                case QcCounterType.TestModeOperations:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Counters from with are added first, and a source counter is added only when
        /// target.Contains reports its descriptor absent, so with takes precedence. For example,
        /// source {FailedOperations=2, ImportedObjects=5} merged with {FailedOperations=4} gives
        /// FailedOperations=4 and ImportedObjects=5.
        /// </summary>
        public static QcCounterCollection MergeWithCounters(this QcCounterCollection sourceCounters, IEnumerable<IQcCounter> with)
        {
            QcCounterCollection target = new QcCounterCollection();
            target.AddRange(with);
            foreach (IQcCounter sourceCounter in sourceCounters)
            {
                if (!target.Contains(sourceCounter.Descriptor))
                {
                    target.Add(sourceCounter);
                }
            }
            return target;
        }
    }
}
