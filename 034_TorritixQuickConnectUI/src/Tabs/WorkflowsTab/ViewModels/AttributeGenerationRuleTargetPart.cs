/*
 * Describes where a generated attribute value goes: a target attribute name plus an optional
 * object rule. The target kind is derived from the rule once, in the constructor, and cannot
 * change afterwards because the rule setter is private.
 */
namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels
{
    using System;
    using Torritix.QuickConnect.ServiceModel;

    public class AttributeGenerationRuleTargetPart
    {
        public AttributeGenerationRuleTargetPart(ObjectRule targetObjectRule, string targetAttributeName)
        {
            TargetAttributeName = targetAttributeName;            
            TargetObjectRule = targetObjectRule;
            Type = DetermineTargetPartType(targetObjectRule);
        }

        public TargetPartType Type
        {
            get;
            private set;
        }

        public string TargetAttributeName { get; set; }

        public ObjectRule TargetObjectRule
        {
            get;
            private set;
        }

        /// <summary>
        /// A null rule maps to DirectSync and the two known rule types map to their own kinds; any
        /// other rule type throws InvalidOperationException, so construction fails.
        /// </summary>
        private static TargetPartType DetermineTargetPartType(ObjectRule targetObjectRule)
        {
            if (targetObjectRule == null)
                return TargetPartType.DirectSync;

            switch (targetObjectRule.RuleType)
            {
                case ObjectRuleType.ReferencedObject:
                    return TargetPartType.ReferencedObject;
                case ObjectRuleType.ParentContainer:
                    return TargetPartType.ParentObject;
                default:
                    throw new InvalidOperationException("Unknown ObjectRuleType.");
            }
        }
    }
}
