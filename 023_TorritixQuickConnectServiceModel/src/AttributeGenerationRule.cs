using System;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using System.Xml;

namespace Torritix.QuickConnect.ServiceModel
{
	/// <summary>
	/// Defines batch engine rules for generating target object attributes
	/// </summary>
	public class AttributeGenerationRule : ConfigurationObject<AttributeGenerationRule>
	{
		/// <summary>
		/// Creates new instance of the rule
		/// </summary>
		public AttributeGenerationRule()
		{
		}

		/// <summary>
		/// Creates new instance of the rule
		/// </summary>
		/// <param name="valueRule">Reference to the value rule</param>
		public AttributeGenerationRule(ValueGenerationRule valueRule) : this(valueRule, string.Empty)
		{
		}

		/// <summary>
		/// Creates new instance of the rule
		/// </summary>
		/// <param name="valueRule">Reference to the value rule</param>
		/// <param name="targetAttributeName">Target attribute name</param>
		public AttributeGenerationRule(ValueGenerationRule valueRule, string targetAttributeName)
		{
			// Validation runs before any field is set, so a failed call leaves no partly built
			// rule. The three-argument constructor chains here and gets the same checks.
			if (valueRule == null)
				throw new ArgumentNullException("value");
			else if (valueRule.InnerRule == null)
				throw new ArgumentException("invalid valueRule", "valueRule.InnerRule");

			this.valueRule = valueRule;
			this.targetAttributeName = targetAttributeName;
		}

		/// <summary>
		/// Creates new instance of the rule
		/// </summary>
		/// <param name="valueRule">Reference to the value rule</param>
		/// <param name="targetObjectRule">Target object attribute rule</param>
		/// <param name="targetAttributeName">Target attribute name</param>
		public AttributeGenerationRule(ValueGenerationRule valueRule, ObjectRule targetObjectRule, string targetAttributeName)
			: this(valueRule, targetAttributeName)
		{
			// Runs after the chained constructor, so the value rule is already validated when this
			// is assigned.
			this.targetObjectRule = targetObjectRule;
		}

		/// <summary>
		/// Target attribute name
		/// </summary>
		public string TargetAttributeName
		{
			get { return targetAttributeName; }
			set { targetAttributeName = value; }
		}

		/// <summary>
		/// Reference the target object attribute rule
		/// </summary>
		public ObjectRule TargetObjectRule
		{
			get { return targetObjectRule; }
		}

		/// <summary>
		/// Target attribute operation
		/// </summary>
		public QcAttributeOperation AttributeOperation
		{
			get { return attributeOperation; }
			set { attributeOperation = value; }
		}

		/// <summary>
		/// Reference the value rule
		/// </summary>
		public ValueGenerationRule ValueRule
		{
			get { return valueRule; }
		}

		/// <summary>
		/// Reference the reference sync options
		/// </summary>
		public ReferencesSyncOptions ReferencesSyncOptions
		{
			get { return referencesSyncOptions; }
		}

		/// <summary>
		/// Identifies whether this rule may be used in reverse only
		/// </summary>
		public bool IsReverseSyncRule
		{
			get { return isBackSyncRule; }
			set { isBackSyncRule = value; }
		}

		private ValueGenerationRule valueRule;
		private ObjectRule targetObjectRule;
		private string targetAttributeName = string.Empty;
		/// <summary>
		/// This is readonly and never null. ReadXml fills it in place instead of replacing it.
		/// </summary>
		private readonly ReferencesSyncOptions referencesSyncOptions = new ReferencesSyncOptions();
		private QcAttributeOperation attributeOperation = QcAttributeOperation.Replace;
		private bool isBackSyncRule = false;
		private const string attrRuleTag = "attrRule";
		private const string valueRuleTag = "valueRule";
		private const string targetObjectRuleTag = "targetObjectRule";
		private const string referencesSyncOptionsTag = "referencesSyncOptions";
		private const string ignoredSourceTypesTag = "ignoredSourceTypes";
		private const string ignoredTargetTypesTag = "ignoredTargetTypes";
		private const string ignoredTypeTag = "ignoredType";
		private const string targetAttrAttributeName = "targetAttr";
		private const string attrOperationAttributeName = "attrOperation";
		private const string notMappedActionAttributeName = "notMappedAction";
		private const string isBackSyncAttributeName = "backSync";
		private const string enabledAttributeName = "enabled";
		private const string invertAttributeName = "invert";

		#region ConfigurationObject<AttributeGenerationRule> Members

		/// <summary>
		/// Deserializes the data from the specified XML reader
		/// </summary>
		/// <param name="reader">Reader containing serialized data</param>
		public override void ReadXml(XmlReader reader)
		{
			while (reader.Read())
			{
				// End tags, text and whitespace are skipped. Elements with names not matched below
				// are also ignored, so their attributes have no effect.
				if (reader.NodeType != XmlNodeType.Element)
					continue;

				switch (reader.Name)
				{
					case attrRuleTag:
						// Attributes missing from the XML keep the field's current value. On a new
						// instance the operation stays Replace and reverse sync stays false.
						if (reader.MoveToAttribute(targetAttrAttributeName))
							targetAttributeName = reader.ReadContentAsString();
						if (reader.MoveToAttribute(attrOperationAttributeName))
						{
							string s = reader.ReadContentAsString();
							// The match is case-insensitive. A name that is not a
							// QcAttributeOperation member throws ArgumentException.
							attributeOperation = (QcAttributeOperation) Enum.Parse(typeof (QcAttributeOperation), s, true);
						}
						if (reader.MoveToAttribute(isBackSyncAttributeName))
							isBackSyncRule = reader.ReadContentAsBoolean();
						break;

					case valueRuleTag:
						// Read moves into the children, and IsStartElement skips whitespace. An
						// empty element, or one with no child element, leaves the current value
						// rule unchanged.
						if (reader.IsEmptyElement || !reader.Read() || !reader.IsStartElement())
							continue;

						valueRule = XmlTools.CreateFromReader<ValueGenerationRule>(reader);
						break;

					case targetObjectRuleTag:
						if (reader.IsEmptyElement || !reader.Read() || !reader.IsStartElement())
							continue;

						ObjectRule rule = XmlTools.CreateFromReader<ObjectRule>(reader);
						// A target object rule with no inner rule is dropped, and any previously
						// held rule is kept.
						if (rule.InnerRule == null)
							continue;

						targetObjectRule = rule;
						break;

					case referencesSyncOptionsTag:
						if (reader.MoveToAttribute(notMappedActionAttributeName))
						{
							string s = reader.ReadContentAsString();
							referencesSyncOptions.NotMappedAction = (NotMappedReferencesAction) Enum.Parse(
								typeof (NotMappedReferencesAction),
								s, true);
						}
						break;

					case ignoredSourceTypesTag:
						if (reader.MoveToAttribute(enabledAttributeName))
							referencesSyncOptions.IgnoredSourceTypesEnabled = reader.ReadContentAsBoolean();
						if (reader.MoveToAttribute(invertAttributeName))
							referencesSyncOptions.InvertIgnoredSourceTypes = reader.ReadContentAsBoolean();
						// MoveToAttribute leaves the reader on an attribute. IsEmptyElement is
						// only meaningful after moving back to the element.
						reader.MoveToElement();
						if (!reader.IsEmptyElement && reader.Read())
						{
							// ReadElementString consumes each whole ignoredType element, so the
							// loop stops at the first sibling with another name or at the closing
							// tag. Entries are added to the existing collection.
							while (reader.IsStartElement(ignoredTypeTag))
								referencesSyncOptions.IgnoredSourceTypes.Add(reader.ReadElementString());
						}
						break;

					case ignoredTargetTypesTag:
						if (reader.MoveToAttribute(enabledAttributeName))
							referencesSyncOptions.IgnoredTargetTypesEnabled = reader.ReadContentAsBoolean();
						if (reader.MoveToAttribute(invertAttributeName))
							referencesSyncOptions.InvertIgnoredTargetTypes = reader.ReadContentAsBoolean();
						reader.MoveToElement();
						if (!reader.IsEmptyElement && reader.Read())
						{
							while (reader.IsStartElement(ignoredTypeTag))
								referencesSyncOptions.IgnoredTargetTypes.Add(reader.ReadElementString());
						}
						break;
				}
			}
		}

		/// <summary>
		/// Serializes the data to the specified XML writer
		/// </summary>
		/// <param name="writer">Writer where serialized data is written</param>
		public override void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(attrRuleTag);

			writer.WriteAttributeString(targetAttrAttributeName, targetAttributeName);
			// The default Replace and a false reverse-sync flag are omitted. This relies on the reader keeping
			// those defaults when the attribute is absent.
			if (attributeOperation != QcAttributeOperation.Replace)
				writer.WriteAttributeString(attrOperationAttributeName, attributeOperation.ToString());
			if (isBackSyncRule)
				writer.WriteAttributeString(isBackSyncAttributeName, XmlConvert.ToString(isBackSyncRule));

			// The reader matches elements by name, so the order of these children does not affect
			// loading.
			if (targetObjectRule != null)
			{
				writer.WriteStartElement(targetObjectRuleTag);
				targetObjectRule.WriteXml(writer);
				writer.WriteEndElement();
			}

			if (valueRule != null)
			{
				writer.WriteStartElement(valueRuleTag);
				valueRule.WriteXml(writer);
				writer.WriteEndElement();
			}

			// The whole element is left out while the not-mapped action is the default, both
			// ignore lists are disabled and both are empty.
			if (referencesSyncOptions.NotMappedAction != ReferencesSyncOptions.DefaultNotMappedAction ||
				referencesSyncOptions.IgnoredSourceTypesEnabled ||
				referencesSyncOptions.IgnoredSourceTypes.Count > 0 ||
				referencesSyncOptions.IgnoredTargetTypesEnabled ||
				referencesSyncOptions.IgnoredTargetTypes.Count > 0)
			{
				writer.WriteStartElement(referencesSyncOptionsTag);

				if (referencesSyncOptions.NotMappedAction != ReferencesSyncOptions.DefaultNotMappedAction)
					writer.WriteAttributeString(notMappedActionAttributeName, referencesSyncOptions.NotMappedAction.ToString());

				// Once the element is written, both lists are always emitted with explicit flags,
				// even if only one of them differs from its default.
				writer.WriteStartElement(ignoredSourceTypesTag);
				writer.WriteAttributeString(enabledAttributeName, XmlConvert.ToString(referencesSyncOptions.IgnoredSourceTypesEnabled));
				writer.WriteAttributeString(invertAttributeName, XmlConvert.ToString(referencesSyncOptions.InvertIgnoredSourceTypes));
				foreach (string s in referencesSyncOptions.IgnoredSourceTypes)
					writer.WriteElementString(ignoredTypeTag, s);
				writer.WriteEndElement();

				writer.WriteStartElement(ignoredTargetTypesTag);
				writer.WriteAttributeString(enabledAttributeName, XmlConvert.ToString(referencesSyncOptions.IgnoredTargetTypesEnabled));
				writer.WriteAttributeString(invertAttributeName, XmlConvert.ToString(referencesSyncOptions.InvertIgnoredTargetTypes));
				foreach (string s in referencesSyncOptions.IgnoredTargetTypes)
					writer.WriteElementString(ignoredTypeTag, s);
				writer.WriteEndElement();

				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		#endregion

		/// <summary>
		/// Creates a string representative for the rule
		/// </summary>
		/// <returns>String representative for the rule</returns>
		public override string ToString()
		{
			// ValueRule must be non-null here. A null reference part formats as empty. For
			// example, display "X", referenced type "user", reference attribute "manager" and
			// target "mail" give "X_user.managermail", and with no referenced object rule they
			// give "X_mail".
			return string.Format("{0}_{1}{2}",
				ValueRule.DisplayView,
				TargetObjectRule != null && TargetObjectRule.RuleType == ObjectRuleType.ReferencedObject ?
					string.Format("{0}.{1}", TargetObjectRule.AsReferencedObjectRule.ReferencedObjectType, TargetObjectRule.AsReferencedObjectRule.ReferenceAttribute) : null,
				targetAttributeName);
		}
	}
}
