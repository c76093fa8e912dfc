using System;
using System.Linq;
using Torritix.QuickConnect.Calculators;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Xunit;

namespace Torritix.QuickConnect.Tests.Common
{
    public class CalculatorTests
    {
        private static ValueGenerationRule ValueFromReferenced(string type, string attribute)
        {
            var rule = ValueGenerationRuleFactory.CreateAttributeOfReferenceObjectValueRule();
            rule.AsAttributeValueRule.SourceAttributeName = attribute;
            rule.AsAttributeValueRule.ObjectRule.AsReferencedObjectRule.ReferencedObjectType = type;
            rule.AsAttributeValueRule.ObjectRule.AsReferencedObjectRule.ReferenceAttribute = "ref";
            return rule;
        }

        private static ValueGenerationRule ValueFromParent(string type)
        {
            var rule = ValueGenerationRuleFactory.CreateAttributeOfParentObjectValueRule();
            rule.AsAttributeValueRule.ObjectRule.AsParentContainerRule.ParentContainerType = type;
            return rule;
        }

        private static WorkflowStep Step(SyncSettings settings, params AttributeGenerationRule[] rules)
        {
            var step = new WorkflowStep { SourceObjectType = "user", TargetObjectType = "contact", StepSyncSettings = settings };
            foreach (var rule in rules)
                (settings.Type == SyncSettingsType.Provision
                    ? settings.AsProvisionSyncSettings.InitialPopulationRules
                    : settings.AsUpdateSyncSettings.UpdateRules).Add(rule);
            return step;
        }

        [Fact]
        public void ObjectTypesSwapSidesForReverseSyncRules()
        {
            var parentTarget = ObjectRule.CreateParentContainerRule();
            parentTarget.AsParentContainerRule.ParentContainerType = "ou";
            var referencedTarget = ObjectRule.CreateReferencedObjectRule();
            referencedTarget.AsReferencedObjectRule.ReferencedObjectType = "manager";

            var forward = new AttributeGenerationRule(ValueFromReferenced("group", "cn"), parentTarget, "x");
            var reverse = new AttributeGenerationRule(ValueFromParent("domain"), referencedTarget, "y") { IsReverseSyncRule = true };

            foreach (var settings in new[] { SyncSettingsFactory.CreateProvisionSyncSettings(), SyncSettingsFactory.CreateUpdateSyncSettings() })
            {
                var step = Step(settings, forward, reverse);

                Assert.Equal(new[] { "group", "manager", "user" }, UsedObjectTypesCalculator.GetUsedSourceObjectTypes(step).OrderBy(t => t));
                Assert.Equal(new[] { "contact", "domain", "ou" }, UsedObjectTypesCalculator.GetUsedTargetObjectTypes(step).OrderBy(t => t));
                Assert.True(UsedObjectTypesCalculator.IsSourceReferencedObjectRulesUsed(step));
                Assert.False(UsedObjectTypesCalculator.IsTargetReferencedObjectRulesUsed(step));
            }
        }

        [Fact]
        public void StepWithoutRulesUsesOnlyItsOwnTypes()
        {
            var step = Step(SyncSettingsFactory.CreateDeprovisionSyncSettings());
            Assert.Equal(new[] { "user" }, UsedObjectTypesCalculator.GetUsedSourceObjectTypes(step));
            Assert.False(UsedObjectTypesCalculator.IsSourceReferencedObjectRulesUsed(step));
        }
    
        [Fact]
        public void UsedAttributesKeepSchemaNamesAndAddTheDeprovisionAttribute()
        {
            var connection = new Connection();
            connection.UniqueIdAttributes.Add("uid");
            var forward = ValueGenerationRuleFactory.CreateAttributeValueRule();
            forward.AsAttributeValueRule.SourceAttributeName = "mail";
            var update = Step(SyncSettingsFactory.CreateUpdateSyncSettings(),
                new AttributeGenerationRule(forward, "x"),
                new AttributeGenerationRule(ValueGenerationRuleFactory.CreateStringValueRule(), "cn") { IsReverseSyncRule = true },
                new AttributeGenerationRule(ValueFromReferenced("group", "member"), "y"));
            var deprovision = Step(SyncSettingsFactory.CreateDeprovisionSyncSettings());
            deprovision.StepSyncSettings.AsDeprovisionSyncSettings.Criteria = DeprovisionCriteria.IsDeprovisioned;
            var workflow = new Workflow();
            foreach (var step in new[] { update, deprovision })
            {
                step.SourceConnectionId = connection.Id;
                workflow.Steps.Add(step);
            }

            var schema = new AttributeSchemaCollection();
            foreach (var name in new[] { "uid", "mail", "cn", "sn" })
                schema.Add(new AttributeSchemaDefinition(name, name));
            var connector = new QcConnectorInfo();
            connector.DeprovisionConfiguration.Add("user", XmlTools.CreateFromXmlString<DeprovisionConfigurationEntry>(
                "<DeprovisionConfigurationEntry><ObjectType>user</ObjectType><DeprovisionAttr>disabled</DeprovisionAttr></DeprovisionConfigurationEntry>"));

            var used = new UsedAttributesCalculator(new[] { workflow }, new[] { connection }, new LinkedConnectionsPair[0], new PasswordSynchronizationRule[0], null)
                .CalculateUsedAttributes("user", schema, connection, connector);

            Assert.Equal(new[] { "cn", "mail", "uid" }, used.UsedAttributesSchema.Select(a => a.Name).OrderBy(n => n));
            Assert.Equal(new[] { "cn", "disabled", "mail", "uid" }, used.AttributesForImport.OrderBy(n => n));
        }
    }
}
