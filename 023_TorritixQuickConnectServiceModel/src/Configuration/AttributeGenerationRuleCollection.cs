using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.UnifiedConnectorModel;

using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    public class AttributeGenerationRuleCollection : ConfigurationObjectsCollection<AttributeGenerationRule>
    {
        internal AttributeGenerationRuleCollection()
        { }

        /// <summary>
        /// ToList copies the items and enumerates the query once, so this collection shares no
        /// storage with source.
        /// </summary>
        internal AttributeGenerationRuleCollection(IEnumerable<AttributeGenerationRule> source)
            : base(source.ToList())
        { }

        /// <summary>
        /// newIndex is the position after removal. For example, [A, B, C] with MoveRule(0, 2) gives
        /// [B, C, A]. Indexes out of range throw.
        /// </summary>
        public void MoveRule(int oldIndex, int newIndex)
        {
            var rule = this[oldIndex];
            if (newIndex < 0 || newIndex >= Count)
            {
                throw new ArgumentOutOfRangeException("newIndex");
            }
            RemoveItem(oldIndex);
            InsertItem(newIndex, rule);
        }

        public void MoveRuleDown(int ruleIndex)
        {
            MoveRule(ruleIndex, ruleIndex + 1);
        }

        public void MoveRuleUp(int ruleIndex)
        {
            MoveRule(ruleIndex, ruleIndex - 1);
        }

        protected override void ValidateItem(AttributeGenerationRule item)
        {
            // The base null check runs first, so item.ValueRule is never read on a null item.
            base.ValidateItem(item);

            if (object.ReferenceEquals(item.ValueRule, null))
            {
                throw new System.ArgumentException("invalid rule", "rule.ValueRule");
            }
        }
    }

    public static class AttributeGenerationRuleUtils
    {
        /// <summary>
        /// Both ends must be ObjectReference. An attribute missing from either schema makes the
        /// result false.
        /// </summary>
        public static bool IsReferenceRule(this AttributeGenerationRule rule, AttributeSchemaCollection srcSchema, AttributeSchemaCollection dstSchema)
        {
            // The rule is a reference rule when the source is: 
            //    attribute of source schema
            // and the target is an:
            //    'objectReference'

            if (rule.ValueRule.RuleType == ValueGenerationRuleType.AttributeValue)
            {
                // This variable is reused for the destination lookup.
                AttributeSchemaDefinition attSchema = null;
                if (srcSchema.TryGetValue(rule.ValueRule.AsAttributeValueRule.SourceAttributeName, out attSchema))
                {
                    if (attSchema.Type == QcAttributeType.ObjectReference)
                    {
                        if (dstSchema.TryGetValue(rule.TargetAttributeName, out attSchema))
                        {
                            if (attSchema.Type == QcAttributeType.ObjectReference)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        public static AttributeGenerationRuleCollection ReferenceRules(this AttributeGenerationRuleCollection source, AttributeSchemaCollection srcSchema, AttributeSchemaCollection dstSchema)
        {
            // ReferenceRules and ExceptReferenceRules split a collection with no overlap and keep
            // the original order.
            return new AttributeGenerationRuleCollection(source.Where(rule => IsReferenceRule(rule, srcSchema, dstSchema)));
        }

        public static AttributeGenerationRuleCollection ExceptReferenceRules(this AttributeGenerationRuleCollection source, AttributeSchemaCollection srcSchema, AttributeSchemaCollection dstSchema)
        {
            return new AttributeGenerationRuleCollection(source.Where(rule => !IsReferenceRule(rule, srcSchema, dstSchema)));
        }

        /// <summary>
        /// The same split, with each side's schema taken from its provider for the object type.
        /// </summary>
        public static AttributeGenerationRuleCollection ReferenceRules(this AttributeGenerationRuleCollection source, string srcObjectType, ISchemaProvider srcSchemaProvider, string dstObjectType, ISchemaProvider dstSchemaProvider)
        {
            return ReferenceRules(source, srcSchemaProvider.GetAttributes(srcObjectType), dstSchemaProvider.GetAttributes(dstObjectType));
        }

        public static AttributeGenerationRuleCollection ExceptReferenceRules(this AttributeGenerationRuleCollection source, string srcObjectType, ISchemaProvider srcSchemaProvider, string dstObjectType, ISchemaProvider dstSchemaProvider)
        {
            return ExceptReferenceRules(source, srcSchemaProvider.GetAttributes(srcObjectType), dstSchemaProvider.GetAttributes(dstObjectType));
        }

        /// <summary>
        /// A copy of every rule, to edit without touching the source.
        /// </summary>
        public static AttributeGenerationRuleCollection Clone(AttributeGenerationRuleCollection source)
        {
            return new AttributeGenerationRuleCollection(source.Select(rule => rule.Clone()));
        }

        /// <summary>
        /// A reverse (back sync) rule writes to the source object from the target one.
        /// </summary>
        public static bool IsReverseSyncRule(this AttributeGenerationRule rule)
        {
            return rule.IsReverseSyncRule;
        }

        public static AttributeGenerationRuleCollection BackSyncRules(this AttributeGenerationRuleCollection source)
        {
            return new AttributeGenerationRuleCollection(source.Where(rule => rule.IsReverseSyncRule));
        }

        public static AttributeGenerationRuleCollection ExceptBackSyncRules(this AttributeGenerationRuleCollection source)
        {
            return new AttributeGenerationRuleCollection(source.Where(rule => !rule.IsReverseSyncRule));
        }

        /// <summary>
        /// Nested operations rules write to another object than the target one, the one their
        /// TargetObjectRule points to.
        /// </summary>
        public static AttributeGenerationRuleCollection NestedOperationsRules(this AttributeGenerationRuleCollection source)
        {
            return new AttributeGenerationRuleCollection(source.Where(rule => rule.TargetObjectRule != null));
        }

        public static AttributeGenerationRuleCollection ExceptNestedOperationsRules(this AttributeGenerationRuleCollection source)
        {
            return new AttributeGenerationRuleCollection(source.Where(rule => rule.TargetObjectRule == null));
        }

        /// <summary>
        /// The rules whose target object rule points to the same objects as targetObjectRule.
        /// </summary>
        public static AttributeGenerationRuleCollection WhereTargetObjectRuleEquals(this AttributeGenerationRuleCollection source, ObjectRule targetObjectRule)
        {
            string representation = targetObjectRule == null ? null : targetObjectRule.XmlRepresentation;
            return new AttributeGenerationRuleCollection(source.Where(rule =>
                (rule.TargetObjectRule == null ? null : rule.TargetObjectRule.XmlRepresentation) == representation));
        }
    }
}
