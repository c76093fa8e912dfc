using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Security.Cryptography;

namespace Torritix.QuickConnect.ServiceModel
{
	/// <summary>
	/// Serializes value generation rules.
	/// </summary>
	internal interface IValueGenerationRuleSerializer
	{
        /// <summary>
        /// Reads a ValueGenerationRuleBase from an XmlReader.
        /// </summary>
        /// <param name="reader">The reader to read from.</param>
        /// <returns></returns>
        ValueGenerationRuleBase ReadXml(XmlReader reader);

        /// <summary>
        /// Writes a ValueGenerationRuleBase to an XmlWriter.
        /// </summary>
        /// <param name="writer">The writer to write to.</param>
        /// <param name="rule">The rule to serialize.</param>
        void WriteXml(XmlWriter writer, ValueGenerationRuleBase rule);
	}
}
