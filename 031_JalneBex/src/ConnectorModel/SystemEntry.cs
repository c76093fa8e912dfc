/*
 * Models one system object (its type, parent path, name, identifier and attribute collection) and
 * converts it to and from XML by hand through IXmlSerializable. WriteXml emits a systemEntry
 * element that carries the strings as attributes and the identifier and collection as child
 * elements. ReadXml walks the incoming elements and routes each one by name back into the same
 * fields. ObjectId and Attributes are readonly instances created once, so reading fills the
 * existing objects in place.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using JalneBex.Common;

namespace JalneBex.ConnectorModel
{
	[Serializable]
	public class SystemEntry : IXmlSerializable
	{
		#region Fields
		private readonly QcObjectIdentifier objectId = new QcObjectIdentifier();
		private readonly QcAttributeCollection attributes = new QcAttributeCollection();
		private string objectType;
		private string parentPath;
		private string name;
		#endregion

		#region Properties

		public QcObjectIdentifier ObjectId
		{
			get
			{
				return objectId;
			}
		}

		public string ObjectType
		{
			get
			{
				return objectType;
			}
			set
			{
				objectType = value;
			}
		}

		public string ParentPath
		{
			get
			{
				return parentPath;
			}
			set
			{
				parentPath = value;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public QcAttributeCollection Attributes
		{
			get
			{
				return attributes;
			}
		}

		#endregion

		#region IXmlSerializable

		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Reads to the end of the current element, or of the reader when it is not on an element.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			XmlReader outer = reader;
			bool scoped = outer.NodeType == XmlNodeType.Element;
			if (scoped)
			{
				reader = outer.ReadSubtree();
			}

			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.Name)
					{
						case "systemEntry":
							// An attribute missing from the element leaves the matching field at
							// its earlier value.
							if (reader.MoveToAttribute("ObjectType"))
							{
								objectType = reader.ReadContentAsString();
							}
							if (reader.MoveToAttribute("ParentPath"))
							{
								parentPath = reader.ReadContentAsString();
							}
							if (reader.MoveToAttribute("Name"))
							{
								name = reader.ReadContentAsString();
							}
							break;
						case "qcObjectIdentifier":
							XmlTools.ReadInOuterScope<QcObjectIdentifier>(reader, objectId, (r, id) => id.ReadXml(r), false);
							break;
						case "qcAttributeCollection":
							XmlTools.ReadInOuterScope<QcAttributeCollection>(reader, attributes, (r, attrs) => attrs.ReadXml(r), false);
							break;
					}
				}
			}

			// Closing the subtree reader leaves the outer reader on this element's end tag, or on
			// the element itself if it was empty. The extra Read steps past it so the caller
			// resumes at the next node.
			if (scoped)
			{
				reader.Close();
				outer.Read();
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("systemEntry");
			writer.WriteAttributeString("ObjectType", ObjectType);
			if (ParentPath != null)
			{
				writer.WriteAttributeString("ParentPath", ParentPath);
			}
			if (Name != null)
			{
				writer.WriteAttributeString("Name", Name);
			}
			ObjectId.WriteXml(writer);
			// When the collection is empty, no element is written for it, so reading such XML
			// leaves Attributes untouched.
			if (Attributes.Count > 0)
			{
				Attributes.WriteXml(writer);
			}
			writer.WriteEndElement();
		}

		#endregion
	}
}
