/*
 * XML-serializable settings for one workflow step extension handler: a name, a HandlingMethodsSeq
 * value, an enabled flag and an optional ExtensionCommand. WriteXml emits one element with the
 * scalar values as attributes and hands the command to ExtensionSerializer as a child element.
 * ReadXml looks for that element and for an extension element, using the same constant names, so
 * both sides must change together.
 */
using System;
using System.Xml;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
	public class WorkflowStepExtensionHandler : ConfigurationObject<WorkflowStepExtensionHandler>
	{
		const String workflowStepExtensionHandlerTag = "workflowStepExtensionHandler";
		const String nameName = "name";
		const String handlingMethodSeqName = "handlingMethodSeq";
		const String isEnabledName = "isEnabled";

		private String _name;
		private HandlingMethodsSeq _handlingMethodSeq;
		private ExtensionCommand _extensionCommand;
		/// <summary>
		/// Defaults to true, so a missing isEnabled attribute yields an enabled handler.
		/// </summary>
		private Boolean _isEnabled = true;

		public String Name { get { return _name; } set { _name = value; } }
		public HandlingMethodsSeq HandlingMethodSeq { get { return _handlingMethodSeq; } set { _handlingMethodSeq = value; } }
		public ExtensionCommand ExtensionCommand { get { return _extensionCommand; } set { _extensionCommand = value; } }

		public Boolean IsEnabled { get { return _isEnabled; } set { _isEnabled = value; } }

		public WorkflowStepExtensionHandler() { }

		public override void ReadXml(XmlReader reader)
		{
			// Runs until the reader has no more nodes; other elements are ignored, and a later
			// extension element replaces a command read earlier.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					String nodeName = reader.Name;

					switch (nodeName)
					{
						case workflowStepExtensionHandlerTag:
							if (reader.MoveToAttribute(nameName))
							{
								_name = reader.ReadContentAsString();
							}

							if (reader.MoveToAttribute(handlingMethodSeqName))
							{
								// Throws on a name that HandlingMethodsSeq does not define; the
								// ToString output that WriteXml produces parses back.
								_handlingMethodSeq = (HandlingMethodsSeq)Enum.Parse(typeof(HandlingMethodsSeq), reader.ReadContentAsString());
							}

							if (reader.MoveToAttribute(isEnabledName))
							{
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
			writer.WriteStartElement(workflowStepExtensionHandlerTag);

			writer.WriteAttributeString(nameName, _name);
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
