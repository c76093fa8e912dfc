using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
	/// <summary>
	/// One named setting of an extension command. A secure parameter is one the service stores
	/// encrypted; its value travels as a SecureParameter does.
	/// </summary>
	public class ExtensionParameter : SecureParameter
	{
		public ExtensionParameter()
		{
		}

		public ExtensionParameter(string name, string value, bool isSecure)
		{
			Name = name;
			Value = value;
			IsSecure = isSecure;
		}

		public string Name { get; set; }

		public bool IsSecure { get; set; }
	}

	/// <summary>
	/// Parameters keyed by name, compared without regard to case.
	/// </summary>
	public class ExtensionParameterCollection : ConfigurationObjectsKeyedCollection<string, ExtensionParameter>
	{
		public ExtensionParameterCollection()
			: base(parameter => parameter.Name, StringComparer.OrdinalIgnoreCase)
		{
		}
	}

	/// <summary>
	/// Names the extension to run (its Id) and the configuration it runs with: the parameters it
	/// declares, and the dynamic ones a user added to it.
	/// </summary>
	public class ExtensionCommand : ConfigurationObject<ExtensionCommand>
	{
		private readonly ExtensionParameterCollection parameters = new ExtensionParameterCollection();
		private readonly ExtensionParameterCollection dynamicParameters = new ExtensionParameterCollection();

		public string Id { get; set; }

		public ExtensionParameterCollection Parameters
		{
			get { return parameters; }
		}

		public ExtensionParameterCollection DynamicParameters
		{
			get { return dynamicParameters; }
		}

		public override void ReadXml(XmlReader reader)
		{
			ExtensionSerializer.Read(reader, this);
		}

		public override void WriteXml(XmlWriter writer)
		{
			ExtensionSerializer.WriteXml(writer, this);
		}
	}

	/// <summary>
	/// Reads and writes an extension command as an "extension" element: its id as an attribute,
	/// then one "parameter" (or "dynamicParameter") element per parameter, holding the value as a
	/// secureParameter element.
	/// </summary>
	public static class ExtensionSerializer
	{
		private const string extensionTag = "extension";
		private const string parameterTag = "parameter";
		private const string dynamicParameterTag = "dynamicParameter";
		private const string idAttributeName = "id";
		private const string nameAttributeName = "name";
		private const string isSecureAttributeName = "isSecure";

		/// <summary>
		/// Reads the extension element the reader stands on. With readEndElement false the reader
		/// is left on its end tag.
		/// </summary>
		public static ExtensionCommand ReadXml(XmlReader reader, bool readEndElement)
		{
			return reader.ReadInOuterScope(new ExtensionCommand(), Read, readEndElement);
		}

		internal static void Read(XmlReader reader, ExtensionCommand command)
		{
			while (reader.Read())
			{
				if (reader.NodeType != XmlNodeType.Element) continue;

				switch (reader.Name)
				{
					case extensionTag:
						if (reader.MoveToAttribute(idAttributeName))
							command.Id = reader.ReadContentAsString();
						break;
					case parameterTag:
						command.Parameters.Add(ReadParameter(reader));
						break;
					case dynamicParameterTag:
						command.DynamicParameters.Add(ReadParameter(reader));
						break;
				}
			}
		}

		private static ExtensionParameter ReadParameter(XmlReader reader)
		{
			var parameter = new ExtensionParameter();
			if (reader.MoveToAttribute(nameAttributeName))
				parameter.Name = reader.ReadContentAsString();
			if (reader.MoveToAttribute(isSecureAttributeName))
				parameter.IsSecure = reader.ReadContentAsBoolean();
			reader.MoveToElement();
			// The value is the secureParameter element inside.
			reader.ReadInOuterScope(parameter, (r, p) => p.ReadXml(r), false);
			return parameter;
		}

		public static void WriteXml(XmlWriter writer, ExtensionCommand command)
		{
			writer.WriteStartElement(extensionTag);
			writer.WriteAttributeString(idAttributeName, command.Id);
			foreach (var parameter in command.Parameters)
				WriteParameter(writer, parameterTag, parameter);
			foreach (var parameter in command.DynamicParameters)
				WriteParameter(writer, dynamicParameterTag, parameter);
			writer.WriteEndElement();
		}

		private static void WriteParameter(XmlWriter writer, string tag, ExtensionParameter parameter)
		{
			writer.WriteStartElement(tag);
			writer.WriteAttributeString(nameAttributeName, parameter.Name);
			writer.WriteAttributeString(isSecureAttributeName, XmlConvert.ToString(parameter.IsSecure));
			parameter.WriteXml(writer);
			writer.WriteEndElement();
		}
	}
}
