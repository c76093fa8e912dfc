using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.Calculators
{
    /// <summary>
    /// Finds the objects that an object rule points to from a root object: the objects its
    /// reference attribute holds, or its parent container.
    /// </summary>
    internal static class ResolveObjectsUtils
    {
        /// <summary>
        /// The objects a value rule reads its values from: the root object itself, or, when the
        /// rule reads an attribute of another object, the objects its object rule points to.
        /// </summary>
        public static IList<SystemEntry> GetSourceObjects(ValueGenerationRule valueRule, SystemEntry rootObject, IReferencesResolver referencesResolver)
        {
            AttributeValueRule attributeValueRule = valueRule.AsAttributeValueRule;
            if (attributeValueRule == null || attributeValueRule.ObjectRule == null)
            {
                return new List<SystemEntry> { rootObject };
            }
            return GetTargetObjects(attributeValueRule.ObjectRule, rootObject, referencesResolver).ToList();
        }

        /// <summary>
        /// Referenced objects are only those of the rule's referenced object type, when it names
        /// one; a root object without a parent gives no object.
        /// </summary>
        public static IEnumerable<SystemEntry> GetTargetObjects(ObjectRule objectRule, SystemEntry rootObject, IReferencesResolver referencesResolver)
        {
            switch (objectRule.RuleType)
            {
                case ObjectRuleType.ReferencedObject:
                    ReferencedObjectRule referencedObjectRule = objectRule.AsReferencedObjectRule;
                    IEnumerable<SystemEntry> referencedObjects = referencesResolver.GetReferenceAttributeValues(rootObject, referencedObjectRule.ReferenceAttribute);
                    if (string.IsNullOrEmpty(referencedObjectRule.ReferencedObjectType))
                    {
                        return referencedObjects;
                    }
                    return referencedObjects.Where(entry => string.Equals(entry.ObjectType, referencedObjectRule.ReferencedObjectType, StringComparison.OrdinalIgnoreCase));

                case ObjectRuleType.ParentContainer:
                    SystemEntry parent = referencesResolver.GetObjectParent(rootObject, objectRule.AsParentContainerRule.ParentContainerType);
                    return parent == null ? Enumerable.Empty<SystemEntry>() : new[] { parent };

                default:
                    throw new NotSupportedException(objectRule.RuleType.ToString());
            }
        }

        /// <summary>
        /// The object type of the objects the rule points to.
        /// </summary>
        public static string GetTargetObjectType(ObjectRule objectRule)
        {
            switch (objectRule.RuleType)
            {
                case ObjectRuleType.ReferencedObject:
                    return objectRule.AsReferencedObjectRule.ReferencedObjectType;

                case ObjectRuleType.ParentContainer:
                    return objectRule.AsParentContainerRule.ParentContainerType;

                default:
                    throw new NotSupportedException(objectRule.RuleType.ToString());
            }
        }
    }

    /// <summary>
    /// Object rules are equal when they point the same way (same serialized form).
    /// </summary>
    internal class ObjectRuleComparer : IEqualityComparer<ObjectRule>
    {
        public static readonly ObjectRuleComparer Instance = new ObjectRuleComparer();

        public bool Equals(ObjectRule x, ObjectRule y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            return x.XmlRepresentation == y.XmlRepresentation;
        }

        public int GetHashCode(ObjectRule obj)
        {
            return obj == null || obj.XmlRepresentation == null ? 0 : obj.XmlRepresentation.GetHashCode();
        }
    }
}
