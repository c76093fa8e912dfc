/*
 * Holds counters keyed by their CounterDescriptor, so each descriptor appears at most once and
 * lookups use the descriptors' Equals and GetHashCode. WriteXml writes a counters element with one
 * counter element per item. It records the descriptor kind, counter type, connection id where
 * there is one, value and two flags as attributes. ReadXml rebuilds the descriptors from those
 * attributes through ReadCounterDescriptor and adds new QcCounterImpl instances, so reading into a
 * non-empty collection throws on a descriptor that is already present.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	public class QcCounterCollection : KeyedCollection<CounterDescriptor, IQcCounter>, IXmlSerializable
	{
		#region Constants

		//XML serialization tags

		private const string countersTag = "counters";
		private const string counterTag = "counter";
		private const string typeAttributeName = "type";
		private const string counterTypeAttributeName = "counterType";
		private const string connectionIdAttributeName = "connectionId";
		private const string valueAttributeName = "value";
		private const string isCompletedAttributeName = "isCompleted";
		private const string isResultsAvailableAttributeName = "isResultsAvailable";

		/// <summary>
		/// Class names serve as the type attribute values, and the reader compares against the same
		/// names. Renaming either class therefore changes the XML format and breaks reading of
		/// older data.
		/// </summary>
		static readonly string objectsCounterDescriptorTypeName = typeof(ObjectsCounterDescriptor).Name;
		static readonly string operationsCounterDescriptorTypeName = typeof(OperationsCounterDescriptor).Name;

		#endregion

		#region Methods

		public QcCounterCollection()
		{
		}

		/// <summary>
		/// Dictionary stays null until the first item is added, so an empty collection reports no
		/// match here instead of throwing.
		/// </summary>
		public bool TryGetValue(CounterDescriptor key, out IQcCounter value)
		{
			var dictionary = Dictionary;
			if (dictionary == null)
			{
				value = null;
				return false;
			}

			return dictionary.TryGetValue(key, out value);
		}

		/// <summary>
		/// Add throws on a repeated descriptor, so a duplicate stops the loop and leaves the
		/// earlier counters added.
		/// </summary>
		public void AddRange(IEnumerable<IQcCounter> source)
		{
			foreach (var counter in source)
			{
				Add(counter);
			}
		}

		#endregion

		#region QConnect Members

		/// <summary>
		/// Each counter is keyed by its own descriptor. Replacing the descriptor after the counter
		/// is added is not possible because QcCounterImpl keeps it readonly.
		/// </summary>
		protected override CounterDescriptor GetKeyForItem(IQcCounter item)
		{
			return item.Descriptor;
		}

		#endregion

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Reads elements up to and including the end tag of the element the reader starts on. A
		/// counter whose counter type cannot be parsed is skipped; a missing or unknown type
		/// attribute throws.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			// Depth of the element the serializer handed over. Reading ends at its matching end
			// tag.
			int startDepth = reader.Depth;
			if (reader.IsEmptyElement)
			{
				// Consumes the empty element so the caller continues after it.
				reader.Read();
				return;
			}
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == startDepth)
				{
					// Moves past the closing tag so the caller's reader is on the next sibling.
					reader.Read();
					break;
				}
				if (reader.NodeType == XmlNodeType.Element)
				{
					var elementName = reader.Name;
					switch (elementName)
					{
						// This is the wrapper element that WriteXml emits. It is stepped into, and
						// its children are processed in later iterations.
						case countersTag:
							break;
						case counterTag:
							{
								var counterDescriptor = ReadCounterDescriptor(reader);
								// Null means an ObjectsCounterDescriptor whose counterType
								// attribute failed to parse. That counter is dropped.
								if (counterDescriptor != null)
								{
									var counter = new QcCounterImpl(counterDescriptor);

									// A missing attribute leaves the default, 0 for the value and
									// false for the flags. Attributes are read by name, so their
									// order does not matter.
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

									// Throws if an earlier counter in the same XML, or already in
									// the collection, has an equal descriptor.
									Add(counter);
								}

							}
							break;
					}
				}
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			// Writes its own counters element inside whatever element the serializer opened.
			// ReadXml skips that extra level.
			writer.WriteStartElement(countersTag);

			foreach (var counter in this)
			{
				writer.WriteStartElement(counterTag);

				if (counter.Descriptor is ObjectsCounterDescriptor)
				{
					writer.WriteAttributeString(typeAttributeName, objectsCounterDescriptorTypeName);
					var objectCounterDescriptor = counter.Descriptor as ObjectsCounterDescriptor;
					writer.WriteAttributeString(counterTypeAttributeName, objectCounterDescriptor.CounterType.ToString());
					// The "B" format wraps the Guid in braces, and new Guid(string) in
					// ReadObjectsCounterDescriptor accepts that form.
					writer.WriteAttributeString(connectionIdAttributeName, objectCounterDescriptor.ConnectionId.ToString("B"));
				}
				else if (counter.Descriptor is OperationsCounterDescriptor)
				{
					writer.WriteAttributeString(typeAttributeName, operationsCounterDescriptorTypeName);
					var operationsCounterDescriptor = counter.Descriptor as OperationsCounterDescriptor;
					writer.WriteAttributeString(counterTypeAttributeName, operationsCounterDescriptor.CounterType.ToString());
				}
				else
				{
					// Any third descriptor subclass must get its own branch here and in
					// ReadCounterDescriptor, or serialization fails.
					throw new InvalidOperationException("unknown counter descriptor type");
				}

				// XmlConvert writes culture-invariant text, such as "true" and "false", which
				// ReadContentAsInt and ReadContentAsBoolean read back.
				writer.WriteAttributeString(valueAttributeName, XmlConvert.ToString(counter.Value));
				writer.WriteAttributeString(isCompletedAttributeName, XmlConvert.ToString(counter.IsCompleted));
				writer.WriteAttributeString(isResultsAvailableAttributeName, XmlConvert.ToString(counter.IsCounterResultsAvailable));

				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}

		#endregion

		/// <summary>
		/// A missing type attribute, or a value that matches neither class name, ends reading with
		/// an exception.
		/// </summary>
		private CounterDescriptor ReadCounterDescriptor(XmlReader reader)
		{
			if (reader.MoveToAttribute(typeAttributeName))
			{
				var counterType = reader.ReadContentAsString();
				if (counterType == objectsCounterDescriptorTypeName)
				{
					return ReadObjectsCounterDescriptor(reader);
				}

				if (counterType == operationsCounterDescriptorTypeName)
				{
					return ReadOperationsCounterDescriptor(reader);
				}
			}

			throw new InvalidOperationException("can't read counter descriptor");
		}

		private ObjectsCounterDescriptor ReadObjectsCounterDescriptor(XmlReader reader)
		{
			// Defaults apply when an attribute is absent: ImportedObjects for the type and
			// Guid.Empty for the connection.
			QcCounterType counterType = QcCounterType.ImportedObjects;
			Guid connectionId = Guid.Empty;
			if (reader.MoveToAttribute(counterTypeAttributeName))
			{
				var counterTypeString = reader.ReadContentAsString();
				// Enum.TryParse is case-sensitive here and also accepts numeric strings. Any other
				// unknown name returns null, so the counter is skipped.
				if (!Enum.TryParse(counterTypeString, out counterType))
				{
					return null;
				}
			}

			if (reader.MoveToAttribute(connectionIdAttributeName))
			{
				// A malformed Guid throws a FormatException and aborts the whole read.
				connectionId = new Guid(reader.ReadContentAsString());
			}

			return new ObjectsCounterDescriptor(counterType, connectionId);
		}
		
		private OperationsCounterDescriptor ReadOperationsCounterDescriptor(XmlReader reader)
		{
			if (reader.MoveToAttribute(counterTypeAttributeName))
			{
				var counterTypeString = reader.ReadContentAsString();
				// Unlike the objects descriptor, an unknown counter type here throws instead of
				// skipping the counter.
				var counterType = (QcCounterType)Enum.Parse(typeof(QcCounterType), counterTypeString);

				return new OperationsCounterDescriptor(counterType);
			}

			throw new InvalidOperationException("can't read counter descriptor");
		}
	}
}
