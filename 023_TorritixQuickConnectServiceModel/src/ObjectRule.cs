using System;
using System.Xml;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
	/// <summary>
	/// Points from an object to another one that a rule works on: the object a reference attribute
	/// names, or the container the object is in. Like ValueGenerationRule it wraps one concrete
	/// rule, reached through the As... properties.
	/// </summary>
	public class ObjectRule : ConfigurationObject<ObjectRule>
	{
		private const string objectRuleTag = "objectRule";
		private const string typeAttributeName = "type";
		private const string referenceAttributeAttributeName = "referenceAttribute";
		private const string referencedObjectTypeAttributeName = "referencedObjectType";
		private const string parentContainerTypeAttributeName = "parentContainerType";

		private ObjectRuleBase innerRule;

		public ObjectRule()
		{
		}

		internal ObjectRule(ObjectRuleBase rule)
		{
			if (rule == null)
				throw new ArgumentNullException("rule");

			this.innerRule = rule;
		}

		public static ObjectRule CreateReferencedObjectRule()
		{
			return new ObjectRule(new ReferencedObjectRule());
		}

		public static ObjectRule CreateParentContainerRule()
		{
			return new ObjectRule(new ParentContainerRule());
		}

		public ObjectRuleType RuleType
		{
			get { return innerRule.RuleType; }
		}

		public ReferencedObjectRule AsReferencedObjectRule
		{
			get { return innerRule as ReferencedObjectRule; }
		}

		public ParentContainerRule AsParentContainerRule
		{
			get { return innerRule as ParentContainerRule; }
		}

		internal ObjectRuleBase InnerRule
		{
			get { return innerRule; }
		}

		/// <summary>
		/// An objectRule element of an unknown type, or none at all, leaves the rule empty.
		/// </summary>
		public override void ReadXml(XmlReader reader)
		{
			innerRule = null;
			while (reader.Read())
			{
				if (reader.NodeType != XmlNodeType.Element || reader.Name != objectRuleTag)
					continue;

				ObjectRuleType type;
				string typeName = reader.GetAttribute(typeAttributeName);
				if (typeName == null || !Enum.TryParse(typeName, out type))
					continue;

				switch (type)
				{
					case ObjectRuleType.ReferencedObject:
						innerRule = new ReferencedObjectRule
						{
							ReferenceAttribute = reader.GetAttribute(referenceAttributeAttributeName),
							ReferencedObjectType = reader.GetAttribute(referencedObjectTypeAttributeName)
						};
						break;
					case ObjectRuleType.ParentContainer:
						innerRule = new ParentContainerRule
						{
							ParentContainerType = reader.GetAttribute(parentContainerTypeAttributeName)
						};
						break;
				}
			}
		}

		public override void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(objectRuleTag);
			writer.WriteAttributeString(typeAttributeName, innerRule.RuleType.ToString());
			ReferencedObjectRule referenced = AsReferencedObjectRule;
			if (referenced != null)
			{
				if (referenced.ReferenceAttribute != null)
					writer.WriteAttributeString(referenceAttributeAttributeName, referenced.ReferenceAttribute);
				if (referenced.ReferencedObjectType != null)
					writer.WriteAttributeString(referencedObjectTypeAttributeName, referenced.ReferencedObjectType);
			}
			ParentContainerRule parent = AsParentContainerRule;
			if (parent != null && parent.ParentContainerType != null)
			{
				writer.WriteAttributeString(parentContainerTypeAttributeName, parent.ParentContainerType);
			}
			writer.WriteEndElement();
		}
	}

	public abstract class ObjectRuleBase
	{
		public abstract ObjectRuleType RuleType { get; }
	}

	/// <summary>
	/// The objects of ReferencedObjectType that the ReferenceAttribute of the object names.
	/// </summary>
	public class ReferencedObjectRule : ObjectRuleBase
	{
		internal ReferencedObjectRule()
		{
		}

		public string ReferenceAttribute { get; set; }

		public string ReferencedObjectType { get; set; }

		public override ObjectRuleType RuleType
		{
			get { return ObjectRuleType.ReferencedObject; }
		}
	}

	/// <summary>
	/// The container, of ParentContainerType, that holds the object.
	/// </summary>
	public class ParentContainerRule : ObjectRuleBase
	{
		internal ParentContainerRule()
		{
		}

		public string ParentContainerType { get; set; }

		public override ObjectRuleType RuleType
		{
			get { return ObjectRuleType.ParentContainer; }
		}
	}
}
