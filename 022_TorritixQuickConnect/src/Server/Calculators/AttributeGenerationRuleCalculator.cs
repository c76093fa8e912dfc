/*
 * Produces the attribute modification for one generation rule. It looks up the target attribute's
 * type in the target schema, then dispatches on the rule's value kind: copy from a source entry,
 * evaluate a string rule, or run an extension pipe. The private CreateAttribute overloads return
 * null when there is no value, and CalcRuleResult turns that null into a modification with an
 * empty value array. As a result, callers always get a non-null result carrying the rule's
 * operation. String evaluation is delegated to a ValueGenerationRuleCalculator built from the same
 * extension processor and connection contexts.
 */
using System;
using Torritix.QuickConnect.Common.QcAttributeConverters;
using Torritix.QuickConnect.Server.Extensions;
using Torritix.QuickConnect.ServerCommon.Exceptions;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;


namespace Torritix.QuickConnect.Server.Calculators
{
	public class AttributeGenerationRuleCalculator
	{
		readonly AttributeSchemaCollection targetSchema;
		readonly QcExtensionCommandProcessor extensionCommandProcessor;
		readonly ValueGenerationRuleCalculator valueCalculator;
		readonly ConnectionContext sourceConnectionContext;
		readonly ConnectionContext targetConnectionContext;


		/// <summary>
		/// Only the schema and the extension processor are null-checked; both connection contexts
		/// pass unchecked to the value calculator and the extension variables.
		/// </summary>
		public AttributeGenerationRuleCalculator(AttributeSchemaCollection targetSchema, QcExtensionCommandProcessor extensionCommandProcessor, ConnectionContext sourceConnectionContext, ConnectionContext targetConnectionContext)
		{
			if (targetSchema == null)
			{
				throw new ArgumentNullException("targetSchema");
			}
			if (extensionCommandProcessor == null)
			{
				throw new ArgumentNullException("extensionCommandProcessor");
			}

			this.targetSchema = targetSchema;
			this.extensionCommandProcessor = extensionCommandProcessor;
			this.valueCalculator = new ValueGenerationRuleCalculator(extensionCommandProcessor, sourceConnectionContext, targetConnectionContext);
			this.sourceConnectionContext = sourceConnectionContext;
			this.targetConnectionContext = targetConnectionContext;
		}

		public QcAttributeModification CalcRuleResult(AttributeGenerationRule rule, IOperation operation, SystemEntry overridedSourceObject)
		{
			AttributeSchemaDefinition definition;
			// A target attribute missing from the schema throws instead of producing a result.
			if (!targetSchema.TryGetValue(rule.TargetAttributeName, out definition))
			{
				throw new AttributeNotFoundInSchemaException(rule.TargetAttributeName);
			}

			var result = CreateAttribute(rule.ValueRule, rule.TargetAttributeName, definition.Type, rule.AttributeOperation, operation, overridedSourceObject);
			// Null comes from a NullValue rule, a missing source entry or attribute, or an empty
			// string; the rule's operation is still emitted, with no values.
			if (result == null)
			{
				result = new QcAttributeModification(rule.TargetAttributeName, definition.Type, EmptyArray<object>.Instance, rule.AttributeOperation);
			}
			return result;
		}

		private QcAttributeModification CreateAttribute(ValueGenerationRule valueRule, string attrName, QcAttributeType attrType, QcAttributeOperation attrOperation, IOperation operation, SystemEntry overridedSourceObject)
		{
			switch (valueRule.RuleType)
			{
				case ValueGenerationRuleType.AttributeValue:
					// A non-null overridedSourceObject takes precedence over the operation's own
					// source object.
					var sourceEntry = overridedSourceObject ?? operation.SourceObject;
					return CreateAttribute(valueRule, attrName, attrType, attrOperation, sourceEntry);

				// Both kinds reduce to a single string, which is evaluated against the whole
				// operation rather than one source entry.
				case ValueGenerationRuleType.Rule:
				case ValueGenerationRuleType.StringValue:
					var value = valueCalculator.CalcRuleSingleStringValue(valueRule, operation);
					return CreateAttribute(value, attrName, attrType, attrOperation);

				case ValueGenerationRuleType.Extension:
					return CreateAttribute(valueRule.AsExtensionRule, attrName, attrType, attrOperation, operation);

				case ValueGenerationRuleType.NullValue:
					return null;

				// Any rule type not listed here throws NotImplementedException.
				default:
					throw new NotImplementedException();
			}
		}

		private QcAttributeModification CreateAttribute(ValueGenerationRule valueRule, string attrName, QcAttributeType attrType, QcAttributeOperation attrOperation, SystemEntry sourceEntry)
		{
			// With no source entry, null is returned and the caller ends up with an empty-valued
			// modification.
			if (sourceEntry == null)
			{
				return null;
			}

			var sourceAttr = sourceEntry.Attributes[valueRule.AsAttributeValueRule.SourceAttributeName];
			if (sourceAttr == null)
			{
				return null;
			}

			// The fast path copies values unchanged only when the types match, the rule has no
			// options and all multi-valued values are used. For example, a string attribute copied
			// to a string target keeps its values, including the encrypted form, together with its
			// Secure and Encrypted flags. If any condition fails, the values are re-rendered as
			// strings.
			if (sourceAttr.Type == attrType && // if attrs have the same type
				!valueRule.AsAttributeValueRule.HaveOptions() && // if rule has no options
				valueRule.AsAttributeValueRule.UseMVAttributeValues == UseMVAttributeValues.AllValues) // if we don't need to use mv attr values
			{
				// create fast copy
				return sourceAttr.Encrypted ? 
					new QcAttributeModification(attrName, attrType, sourceAttr.EncryptedValues, attrOperation, sourceAttr.Secure, sourceAttr.Encrypted) : 
					new QcAttributeModification(attrName, attrType, sourceAttr.Values, attrOperation, sourceAttr.Secure, sourceAttr.Encrypted);
			}

			// The slow path renders the source values as strings through the value calculator and
			// converts them to the target type, so the Secure and Encrypted flags are not passed
			// on.
			return QcAttributeConverter.CreateAttributeFromString(
					attrName,
					valueCalculator.CalcRuleStringValue(valueRule, sourceEntry),
					attrType,
					attrOperation);
		}

		private QcAttributeModification CreateAttribute(string value, string attrName, QcAttributeType attrType, QcAttributeOperation attrOperation)
		{
			// Null and empty strings are treated alike: neither produces a value.
			if (String.IsNullOrEmpty(value))
			{
				// empty values are not allowed
				return null;
			}

			return QcAttributeConverter.CreateAttributeFromSingleString(
					attrName,
					value,
					attrType,
					attrOperation);
		}

		private QcAttributeModification CreateAttribute(ExtensionRule valueRule, string attrName, QcAttributeType attrType, QcAttributeOperation attrOperation, IOperation operation)
		{
			// The consumer collects every value the extension pipe emits.
			var result = new AllValuesResultConsumer();
			extensionCommandProcessor.GetPipe(valueRule.Extension).Execute(
				new WellKnownExtensionVars(
					new OperationExtensionVars(operation, sourceConnectionContext, targetConnectionContext)),
				result);

			// This overload never returns null, and the collected values are used without any
			// string conversion to attrType.
			return new QcAttributeModification(attrName, attrType, result.Values, attrOperation);
		}
	}
}
