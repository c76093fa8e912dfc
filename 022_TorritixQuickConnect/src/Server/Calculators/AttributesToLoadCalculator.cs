/*
 * Precomputes which attribute names must be loaded for parent containers and referenced objects on
 * the source and target sides, based on a set of attribute generation rules. The constructor walks
 * every rule once. A rule's target object rule feeds the target side for forward rules and the
 * source side for reverse-sync rules; an attribute-value rule's object rule feeds the opposite
 * side. Referenced-object rules accumulate per reference attribute, and parent-container rules
 * accumulate into one collection per side that starts with the unique-id attributes. The four
 * getters return these collections only when the root object's type matches the configured type,
 * and otherwise fall back to the unique-id attributes.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.Calculators
{ 
    public class AttributesToLoadCalculator
    {
        /// <summary>
        /// Object types that a root object's ObjectType is compared against, ignoring case, before
        /// any rule-derived collection is returned.
        /// </summary>
        private readonly string sourceObjectType;
        private readonly string targetObjectType;

        /// <summary>
        /// Unique-id attribute names of each connection; they seed the parent collections and are
        /// the fallback result of every getter.
        /// </summary>
        private readonly QcAttributeNameCollection sourceUniqueIdAttributes;
        private readonly QcAttributeNameCollection targetUniqueIdAttributes;

        /// <summary>
        /// Keys are reference attribute names compared ignoring case, so rules on "manager" and
        /// "Manager" share one collection. Unlike the parent collections, these values are not
        /// seeded with the unique-id attributes.
        /// </summary>
        private readonly Dictionary<string, QcAttributeNameCollection> sourceReferencesAttrsToLoad = new Dictionary<string, QcAttributeNameCollection>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, QcAttributeNameCollection> targetReferencesAttrsToLoad = new Dictionary<string, QcAttributeNameCollection>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// These start empty and receive the unique-id attributes in the constructor before any
        /// parent-container rule adds to them.
        /// </summary>
        private readonly QcAttributeNameCollection sourceParentAttributesToLoad = new QcAttributeNameCollection();
        private readonly QcAttributeNameCollection targetParentAttributesToLoad = new QcAttributeNameCollection();

        public AttributesToLoadCalculator(ConnectionContext sourceConnectionContext, ConnectionContext targetConnectionContext, string sourceObjectType, string targetObjectType, AttributeGenerationRuleCollection attributeRules)
        {
            sourceUniqueIdAttributes = sourceConnectionContext.Connection.UniqueIdAttributes;
            targetUniqueIdAttributes = targetConnectionContext.Connection.UniqueIdAttributes;

            this.sourceObjectType = sourceObjectType;
            this.targetObjectType = targetObjectType;

            // Seeding comes before the rule loop, so the parent collections contain the unique ids
            // even when no parent-container rule exists.
            sourceParentAttributesToLoad.AddRange(sourceUniqueIdAttributes);
            targetParentAttributesToLoad.AddRange(targetUniqueIdAttributes);

            foreach (AttributeGenerationRule attributeRule in attributeRules)
            {
                // Direction decides the side: for a reverse-sync rule, its target object
                // attributes are gathered on the source side and its value object attributes on
                // the target side.
                bool isBackSyncRule = AttributeGenerationRuleUtils.IsReverseSyncRule(attributeRule);

                // Rules without a target object rule skip this block but are still checked for an
                // attribute-value rule below.
                if (attributeRule.TargetObjectRule != null)
                {
                    // Object rule types other than referenced object and parent container add
                    // nothing here.
                    if (attributeRule.TargetObjectRule.RuleType == ObjectRuleType.ReferencedObject)
                    {
                        if (isBackSyncRule)
                        {
                            AddReferencesAttrsToLoad(sourceReferencesAttrsToLoad, attributeRule.TargetObjectRule.AsReferencedObjectRule, sourceConnectionContext.UsedSchemaProvider);
                        }
                        else
                        {
                            AddReferencesAttrsToLoad(targetReferencesAttrsToLoad, attributeRule.TargetObjectRule.AsReferencedObjectRule, targetConnectionContext.UsedSchemaProvider);
                        }
                    }
                    else if (attributeRule.TargetObjectRule.RuleType == ObjectRuleType.ParentContainer)
                    {
                        if (isBackSyncRule)
                        {
                            AddReferencesAttrsToLoad(sourceParentAttributesToLoad, attributeRule.TargetObjectRule.AsParentContainerRule, sourceConnectionContext.UsedSchemaProvider);
                        }
                        else
                        {
                            AddReferencesAttrsToLoad(targetParentAttributesToLoad, attributeRule.TargetObjectRule.AsParentContainerRule, targetConnectionContext.UsedSchemaProvider);
                        }
                    }
                }

                // Only attribute-value rules are inspected; other value rule types contribute no
                // attributes.
                if (attributeRule.ValueRule.RuleType == ValueGenerationRuleType.AttributeValue)
                {
                    AttributeValueRule attributeValueRule = attributeRule.ValueRule.AsAttributeValueRule;

                    if (attributeValueRule.ObjectRule != null)
                    {
                        // Mirror of the target-object block with the sides swapped: forward rules
                        // add to the source side here, reverse-sync rules to the target side.
                        if (attributeValueRule.ObjectRule.RuleType == ObjectRuleType.ReferencedObject)
                        {
                            if (isBackSyncRule)
                            {
                                AddReferencesAttrsToLoad(targetReferencesAttrsToLoad, attributeValueRule.ObjectRule.AsReferencedObjectRule, targetConnectionContext.UsedSchemaProvider);
                            }
                            else
                            {
                                AddReferencesAttrsToLoad(sourceReferencesAttrsToLoad, attributeValueRule.ObjectRule.AsReferencedObjectRule, sourceConnectionContext.UsedSchemaProvider);
                            }
                        }
                        else if (attributeValueRule.ObjectRule.RuleType == ObjectRuleType.ParentContainer)
                        {
                            if (isBackSyncRule)
                            {
                                AddReferencesAttrsToLoad(targetParentAttributesToLoad, attributeValueRule.ObjectRule.AsParentContainerRule, targetConnectionContext.UsedSchemaProvider);
                            }
                            else
                            {
                                AddReferencesAttrsToLoad(sourceParentAttributesToLoad, attributeValueRule.ObjectRule.AsParentContainerRule, sourceConnectionContext.UsedSchemaProvider);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the attributes to load for a source parent container. A null root, or one whose
        /// type differs from sourceObjectType, gets only the unique ids. For example, with
        /// configured type "user", a root of type "User" gets the full collection and a root of
        /// type "group" gets the unique ids.
        /// </summary>
        public QcAttributeNameCollection GetSourceParentAttributesToLoad(SystemEntry rootObject)
        {
            if (!(rootObject == null) && string.Equals(rootObject.ObjectType, sourceObjectType, StringComparison.OrdinalIgnoreCase))
            {
                return sourceParentAttributesToLoad;
            }

            return sourceUniqueIdAttributes;
        }

        /// <summary>
        /// Target-side counterpart of the source parent getter, checked against targetObjectType.
        /// </summary>
        public QcAttributeNameCollection GetTargetParentAttributesToLoad(SystemEntry rootObject)
        {
            if (!(rootObject == null) && string.Equals(rootObject.ObjectType, targetObjectType, StringComparison.OrdinalIgnoreCase))
            {
                return targetParentAttributesToLoad;
            }

            return targetUniqueIdAttributes;
        }

        /// <summary>
        /// Needs both a matching root type and a collection recorded for referenceAttributeName; an
        /// attribute with no recorded rule falls back to the unique ids. Once the type check
        /// passes, a null name makes the dictionary lookup throw ArgumentNullException.
        /// </summary>
        public QcAttributeNameCollection GetSourceReferencesAttributesToLoad(SystemEntry rootObject, string referenceAttributeName)
        {
            QcAttributeNameCollection attributeNameCollection;
            if ((rootObject != null) && String.Equals(rootObject.ObjectType, sourceObjectType, StringComparison.OrdinalIgnoreCase) &&
                sourceReferencesAttrsToLoad.TryGetValue(referenceAttributeName, out attributeNameCollection))
            {
                return attributeNameCollection;
            }

            return sourceUniqueIdAttributes;
        }

        /// <summary>
        /// Target-side counterpart of the source reference getter, using
        /// targetReferencesAttrsToLoad and targetObjectType.
        /// </summary>
        public QcAttributeNameCollection GetTargetReferencesAttributesToLoad(SystemEntry rootObject, string referenceAttributeName)
        {
            QcAttributeNameCollection attributeNameCollection;
            if ((rootObject != null) && String.Equals(rootObject.ObjectType, targetObjectType, StringComparison.OrdinalIgnoreCase) &&
                targetReferencesAttrsToLoad.TryGetValue(referenceAttributeName, out attributeNameCollection))
            {
                return attributeNameCollection;
            }

            return targetUniqueIdAttributes;
        }

        /// <summary>
        /// Gets or creates the collection for the rule's reference attribute, then appends the
        /// attributes the provider lists for the referenced object type. Several rules on one
        /// reference attribute with different referenced types merge into one collection.
        /// </summary>
        private static void AddReferencesAttrsToLoad(Dictionary<string, QcAttributeNameCollection> to, ReferencedObjectRule rule, IUsedAttributesProvider usedAttributesProvider)
        {
            string referencedObjectType = rule.ReferencedObjectType;
            string referenceAttribute = rule.ReferenceAttribute;

            QcAttributeNameCollection refAttrCollection;
            if (!to.TryGetValue(referenceAttribute, out refAttrCollection))
            {
                refAttrCollection = new QcAttributeNameCollection();
                to[referenceAttribute] = refAttrCollection;
            }

            refAttrCollection.AddRange(usedAttributesProvider.GetAttributesToLoad(referencedObjectType));
        }

        /// <summary>
        /// Parent-container overload: appends the provider's attributes for the parent container
        /// type directly to the per-side collection.
        /// </summary>
        private static void AddReferencesAttrsToLoad(QcAttributeNameCollection to, ParentContainerRule rule, IUsedAttributesProvider usedAttributesProvider)
        {
            string parentObjectType = rule.ParentContainerType;
            to.AddRange(usedAttributesProvider.GetAttributesToLoad(parentObjectType));
        }
    }
}
