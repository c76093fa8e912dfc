/*
 * Holds one rule that ties a target attribute name to a value-generation rule, an attribute
 * operation and reference-sync options, and moves them to and from XML. WriteXml emits an attrRule
 * element and leaves out values still at their defaults. ReadXml leaves a field at its default
 * when its attribute or element is absent, so an omitted value reads back unchanged.
 */
using System;
using System.Xml;
using NLog;
using JalneBex.ConnectorModel;

namespace JalneBex.Common.Configuration
{
	/// <summary>
	/// Represents rule which assigns value to target attribute.
	/// </summary>
	public class AttributeGenerationRule : ConfigurationObject<AttributeGenerationRule>
	{
		#region [ Fields ]
		#region [ Constants ]
		/// <summary>
		/// ReadXml and WriteXml share these element and attribute names, so renaming one changes
		/// the XML format for both directions.
		/// </summary>
		private const string attrRuleTag                   = "attrRule";
		private const string valueRuleTag                  = "valueRule";
		private const string referencesSyncOptionsTag      = "referencesSyncOptions";
		private const string ignoredSourceTypesTag         = "ignoredSourceTypes";
		private const string ignoredTargetTypesTag         = "ignoredTargetTypes";
		private const string ignoredTypeTag                = "ignoredType";

		private const string targetAttrAttributeName       = "targetAttr";
		private const string attrOperationAttributeName    = "attrOperation";
		private const string notMappedActionAttributeName  = "notMappedAction";
		private const string enabledAttributeName          = "enabled";
		#endregion

		private static readonly Logger  log = LogManager.GetCurrentClassLogger();

		private string                  targetAttributeName = string.Empty;
		private ValueGenerationRule     valueRule = null;
		readonly ReferencesSyncOptions  referencesSyncOptions = new ReferencesSyncOptions();
		/// <summary>
		/// Replace is the default: WriteXml omits attrOperation for it, and ReadXml keeps it when
		/// the attribute is missing.
		/// </summary>
		private QcAttributeOperation    attributeOperation = QcAttributeOperation.Replace;
		#endregion

		#region [ Constructors ]
		public AttributeGenerationRule()
		{
		}

		public AttributeGenerationRule(ValueGenerationRule valueRule)
			: this(valueRule, string.Empty)
		{}

		/// <summary>
		/// Rejects a null valueRule or a null InnerRule; the parameterless constructor skips these
		/// checks, so valueRule stays null until ReadXml assigns one.
		/// </summary>
		public AttributeGenerationRule(ValueGenerationRule valueRule, string targetAttributeName)
		{
			if (valueRule == null)
				throw new ArgumentNullException("value");

			if (valueRule.InnerRule == null)
				throw new ArgumentException("invalid valueRule", "valueRule.InnerRule");

			this.valueRule = valueRule;
			this.targetAttributeName = targetAttributeName;
		}
		#endregion

		#region [ Properties ]
		/// <summary>
		/// Gets name of target attribute.
		/// </summary>
		public string TargetAttributeName
		{
			get { return targetAttributeName; }
			set { targetAttributeName = value; }
		}

		public QcAttributeOperation AttributeOperation
		{
			get { return attributeOperation; }
			set { attributeOperation = value; }
		}

		/// <summary>
		/// Gets instance of rule.
		/// </summary>
		public ValueGenerationRule ValueRule
		{
			get { return valueRule; }
		}

		public ReferencesSyncOptions ReferencesSyncOptions
		{
			get { return referencesSyncOptions; }
		}
		#endregion

		#region ICustomXmlSerializable Members

		public override void ReadXml(XmlReader reader)
		{
			// Reads until reader.Read returns false, dispatching on each element's name at any
			// depth; an unknown name only logs a warning and does not stop reading.
			while (reader.Read())
			{
				if (reader.NodeType != XmlNodeType.Element)
					continue;
				switch (reader.Name)
				{
					case attrRuleTag:
						if (reader.MoveToAttribute(targetAttrAttributeName))
						{
							targetAttributeName = reader.ReadContentAsString();
						}

						if (reader.MoveToAttribute(attrOperationAttributeName))
						{
							string sAttributeOperation = reader.ReadContentAsString();
							// Parsing ignores case, and text that matches no enum member makes
							// Enum.Parse throw, which ends the whole read.
							attributeOperation = (QcAttributeOperation)Enum.Parse(typeof(QcAttributeOperation), sAttributeOperation, true);
						}
						break;

					case valueRuleTag:
						// Steps onto the first child element and passes the reader to
						// XmlTools.CreateFromReader; an empty valueRule element, or one with no
						// child element, keeps the previous rule.
						if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
						{
							valueRule = XmlTools.CreateFromReader<ValueGenerationRule>(reader);
						}
						break;

					case referencesSyncOptionsTag:
						if (reader.MoveToAttribute(notMappedActionAttributeName))
						{
							string sNotMappedAction = reader.ReadContentAsString();
							referencesSyncOptions.NotMappedAction = (NotMappedReferencesAction)Enum.Parse(typeof(NotMappedReferencesAction), sNotMappedAction, true);
						}
						break;

					case ignoredSourceTypesTag:
						if (reader.MoveToAttribute(enabledAttributeName))
						{
							referencesSyncOptions.IgnoredSourceTypesEnabled = reader.ReadContentAsBoolean();
						}
						// Returns from the attribute node to the element so that IsEmptyElement
						// reports on the element itself rather than on the attribute, where it is
						// always false.
						reader.MoveToElement();
						if (!reader.IsEmptyElement && reader.Read())
						{
							// ReadElementString consumes each ignoredType element and moves past
							// it, so the loop ends at the first node that is not an ignoredType
							// start. Entries are appended to the existing list with no duplicate
							// check.
							while (reader.IsStartElement(ignoredTypeTag))
							{
								referencesSyncOptions.IgnoredSourceTypes.Add(reader.ReadElementString());
							}
						}
						break;

					case ignoredTargetTypesTag:
						if (reader.MoveToAttribute(enabledAttributeName))
						{
							referencesSyncOptions.IgnoredTargetTypesEnabled = reader.ReadContentAsBoolean();
						}
						reader.MoveToElement();
						if (!reader.IsEmptyElement && reader.Read())
						{
							while (reader.IsStartElement(ignoredTypeTag))
							{
								referencesSyncOptions.IgnoredTargetTypes.Add(reader.ReadElementString());
							}
						}
						break;

					default:
						log.Warn("XmlNode '{0}' is unknown!", reader.Name);
						break;
				}
			}
		}

		public override void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(attrRuleTag);
			writer.WriteAttributeString(targetAttrAttributeName, targetAttributeName);
			// Only a non-default operation is written; reading without the attribute restores
			// Replace.
			if (attributeOperation != QcAttributeOperation.Replace)
			{
				writer.WriteAttributeString(attrOperationAttributeName, attributeOperation.ToString());
			}

			if (valueRule != null)
			{
				writer.WriteStartElement(valueRuleTag);
				valueRule.WriteXml(writer);
				writer.WriteEndElement();
			}

			// The referencesSyncOptions element is written only when at least one option differs
			// from its default. Once it is written, both ignored-type lists are included, even an
			// empty, disabled one.
			if (referencesSyncOptions.NotMappedAction != ReferencesSyncOptions.DefaultNotMappedAction ||
			    referencesSyncOptions.IgnoredSourceTypesEnabled || referencesSyncOptions.IgnoredSourceTypes.Count > 0 ||
			    referencesSyncOptions.IgnoredTargetTypesEnabled || referencesSyncOptions.IgnoredTargetTypes.Count > 0)
			{
				writer.WriteStartElement(referencesSyncOptionsTag);
				if (referencesSyncOptions.NotMappedAction != ReferencesSyncOptions.DefaultNotMappedAction)
				{
					writer.WriteAttributeString(notMappedActionAttributeName, referencesSyncOptions.NotMappedAction.ToString());
				}

				writer.WriteStartElement(ignoredSourceTypesTag);
				// XmlConvert writes "true" or "false", which ReadContentAsBoolean parses back when
				// the file is read.
				writer.WriteAttributeString(enabledAttributeName, XmlConvert.ToString(referencesSyncOptions.IgnoredSourceTypesEnabled));
				foreach (string type in referencesSyncOptions.IgnoredSourceTypes)
				{
					writer.WriteElementString(ignoredTypeTag, type);
				}
				writer.WriteEndElement();

				writer.WriteStartElement(ignoredTargetTypesTag);
				writer.WriteAttributeString(enabledAttributeName, XmlConvert.ToString(referencesSyncOptions.IgnoredTargetTypesEnabled));
				foreach (string type in referencesSyncOptions.IgnoredTargetTypes)
				{
					writer.WriteElementString(ignoredTypeTag, type);
				}
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			// Closes attrRule, which is left open so that the value and sync-option elements are
			// written inside it.
			writer.WriteEndElement();
		}
		#endregion
	}
}
