/*
 * XML-serializable settings for one connection extension handler: a name, two handling-method enum
 * values, an enabled flag and an optional ExtensionCommand. WriteXml emits one element with the
 * scalar values as attributes and hands the command to ExtensionSerializer as a child element.
 * ReadXml walks the reader looking for that element and for an extension element, using the same
 * constant names, so the reader and the writer must change together.
 */
using System;
using System.Xml;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
	public class ConnectionExtensionHandler : ConfigurationObject<ConnectionExtensionHandler>
	{
		const String connectionExtensionHandlerTag = "connectionExtensionHandler";
		const String nameName = "name";
		const String handlingMethodName = "handlingMethod";
		const String handlingMethodSeqName = "handlingMethodSeq";
		const String isEnabledName = "isEnabled";

		private String _name;
		private HandlingMethods _handlingMethod;
		private HandlingMethodsSeq _handlingMethodSeq;
		private ExtensionCommand _extensionCommand;
		/// <summary>
		/// Starts as true, so input without an isEnabled attribute yields an enabled handler.
		/// </summary>
		private Boolean _isEnabled = true;

		public String Name { get { return _name; } set { _name = value; } }
		public HandlingMethods HandlingMethod { get { return _handlingMethod; } set { _handlingMethod = value; } }
		public HandlingMethodsSeq HandlingMethodSeq { get { return _handlingMethodSeq; } set { _handlingMethodSeq = value; } }
		public ExtensionCommand ExtensionCommand { get { return _extensionCommand; } set { _extensionCommand = value; } }

		public Boolean IsEnabled { get { return _isEnabled; } set { _isEnabled = value; } }

		public ConnectionExtensionHandler() { }

		public override void ReadXml(XmlReader reader)
		{
			// Loops until Read returns false; elements other than the two known names are skipped,
			// and a later extension element replaces a command read earlier.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					String nodeName = reader.Name;

					switch (nodeName)
					{
						case connectionExtensionHandlerTag:
							if (reader.MoveToAttribute(nameName))
							{
								_name = reader.ReadContentAsString();
							}

							if (reader.MoveToAttribute(handlingMethodName))
							{
								// Enum.Parse throws on a name that HandlingMethods does not
								// define; WriteXml writes the value with ToString, so its own
								// output parses back.
								_handlingMethod = (HandlingMethods)Enum.Parse(typeof(HandlingMethods), reader.ReadContentAsString());
							}

							if (reader.MoveToAttribute(handlingMethodSeqName))
							{
								_handlingMethodSeq = (HandlingMethodsSeq)Enum.Parse(typeof(HandlingMethodsSeq), reader.ReadContentAsString());
							}

							if (reader.MoveToAttribute(isEnabledName))
							{
								// Boolean.Parse accepts True or False in any case, which matches
								// what bool.ToString writes, and throws on anything else, such as
								// 1.
								_isEnabled = Boolean.Parse(reader.ReadContentAsString());
							}
							break;
						case "extension":
							_extensionCommand = ExtensionSerializer.ReadXml(reader, false);
							break;
					}
				}
			}
		}

		public override void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(connectionExtensionHandlerTag);

			writer.WriteAttributeString(nameName, _name);
			writer.WriteAttributeString(handlingMethodName, _handlingMethod.ToString());
			writer.WriteAttributeString(handlingMethodSeqName, _handlingMethodSeq.ToString());
			writer.WriteAttributeString(isEnabledName, _isEnabled.ToString());

			if (_extensionCommand != null)
			{
				ExtensionSerializer.WriteXml(writer, _extensionCommand);
			}
			writer.WriteEndElement();
		}
	}
}
