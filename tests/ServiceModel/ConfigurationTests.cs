using System;
using System.Linq;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Xunit;

namespace Torritix.QuickConnect.Tests.ServiceModel
{
    public class ConfigurationTests
    {
        private static ExtensionCommand Script(string text)
        {
            var command = new ExtensionCommand { Id = "PowerShell script" };
            command.Parameters.Add(new ExtensionParameter("ScriptText", text, false));
            return command;
        }

        [Fact]
        public void ConnectionKeepsEverySettingThroughItsXml()
        {
            var connection = new Connection { Name = "HR", Description = "d", ConnectorId = "ldap", IsShared = true, DupAnchorStrategy = AnchorStrategy.Last };
            connection.ConnectionParameters.Add("server", "dc1");
            connection.RemoteAccessParameters.Add(RemoteConnectionParameterNames.RemoteServerPort, "8080");
            connection.UniqueIdAttributes.Add("objectGUID");
            connection.Scope.Add(new ScopeNode(new ContainerNode("OU=a"), ScopeEntryType.Exclude));
            var filter = new Filter();
            filter.ExplIncludeAnchors.Add(Guid.NewGuid());
            connection.Filters["User"] = filter;
            connection.ExtensionHandlers.Add(new ConnectionExtensionHandler { Name = "post", HandlingMethodSeq = HandlingMethodsSeq.Post, ExtensionCommand = Script("echo 1") });
            connection.PasswordSyncOptions.IsPasswordSyncEnabled = true;

            var copy = XmlTools.CreateFromXmlString<Connection>(connection.XmlRepresentation);

            Assert.Equal(connection.Id, copy.Id);
            Assert.Equal(new[] { "HR", "d", "ldap" }, new[] { copy.Name, copy.Description, copy.ConnectorId });
            Assert.True(copy.IsShared);
            Assert.Equal(AnchorStrategy.Last, copy.DupAnchorStrategy);
            Assert.Equal("dc1", copy.ConnectionParameters["server"].Value);
            Assert.Equal(8080, new RemoteAccessParameters(copy.RemoteAccessParameters).Port);
            Assert.Equal(new[] { "objectGUID" }, copy.UniqueIdAttributes.ToArray());
            Assert.Equal(ScopeEntryType.Exclude, copy.Scope.Single().Type);
            Assert.Equal(filter.ExplIncludeAnchors, copy.Filters["user"].ExplIncludeAnchors);
            Assert.Equal("echo 1", copy.ExtensionHandlers.Single().ExtensionCommand.Parameters["scripttext"].Value);
            Assert.True(copy.PasswordSyncOptions.IsPasswordSyncEnabled);
        }

        [Fact]
        public void WorkflowStepsKeepTheirExtensionHandlers()
        {
            var workflow = new Workflow { Name = "w" };
            var step = new WorkflowStep { Name = "s", SourceObjectType = "user" };
            step.ExtensionHandlers.Add(new WorkflowStepExtensionHandler { Name = "pre", HandlingMethodSeq = HandlingMethodsSeq.Pre, ExtensionCommand = Script("x") });
            workflow.Steps.Add(step);

            var copy = workflow.Clone();

            var copiedStep = copy.Steps.Single();
            Assert.Equal("user", copiedStep.SourceObjectType);
            Assert.Equal(HandlingMethodsSeq.Pre, copiedStep.ExtensionHandlers.Single().HandlingMethodSeq);
            Assert.Equal("x", copiedStep.ExtensionHandlers.Single().ExtensionCommand.Parameters["ScriptText"].Value);
        }

        [Fact]
        public void ValueRulesOfEveryKindSurviveCloning()
        {
            var attribute = ValueGenerationRuleFactory.CreateAttributeOfReferenceObjectValueRule();
            attribute.AsAttributeValueRule.SourceAttributeName = "cn";
            attribute.AsAttributeValueRule.ObjectRule.AsReferencedObjectRule.ReferenceAttribute = "manager";
            attribute.AsAttributeValueRule.CutAttributeValue = true;
            attribute.AsAttributeValueRule.ToPosition = 3;
            attribute.AsAttributeValueRule.UseMVAttributeValues = UseMVAttributeValues.LastValue;
            var extension = ValueGenerationRuleFactory.CreateExtensionRule();
            extension.AsExtensionRule.Extension = Script("$src");
            var merge = ValueGenerationRuleFactory.CreateMergeValueRule();
            merge.AsMergeValueRule.SourceAttributeName = "member";
            merge.AsMergeValueRule.MethodToMerge = MergeMethod.TwoWayMerge;
            var text = ValueGenerationRuleFactory.CreateStringValueRule();
            text.AsStringValueRule.Value = "fixed";

            var a = attribute.Clone().AsAttributeValueRule;
            Assert.Equal("cn", a.SourceAttributeName);
            Assert.Equal("manager", a.ObjectRule.AsReferencedObjectRule.ReferenceAttribute);
            Assert.True(a.HaveOptions());
            Assert.Equal(3, a.ToPosition);
            Assert.Equal(UseMVAttributeValues.LastValue, a.UseMVAttributeValues);
            Assert.Equal("$src", extension.Clone().AsExtensionRule.Extension.Parameters["ScriptText"].Value);
            Assert.Equal(MergeMethod.TwoWayMerge, merge.Clone().AsMergeValueRule.MethodToMerge);
            Assert.Equal("fixed", text.Clone().AsStringValueRule.Value);
            Assert.Equal(ValueGenerationRuleType.ParentObject, ValueGenerationRuleFactory.CreateParentObjectRule().Clone().RuleType);
            Assert.Equal(ObjectRuleType.ParentContainer, ValueGenerationRuleFactory.CreateAttributeOfParentObjectValueRule().Clone().AsAttributeValueRule.ObjectRule.RuleType);
        }

        [Fact]
        public void MappingRuleSidesAreFoundByConnectionOnly()
        {
            Guid c1 = Guid.NewGuid(), c2 = Guid.NewGuid();
            var pair = new LinkedObjectTypesPair(c1, c2);
            var rule = pair.CreateNewMappingRule();
            rule.Containers[c1].Add(new ContainerNode("OU=x"));

            Assert.Single(rule.Containers[c1]);
            Assert.Empty(rule.Containers[c2]);
            Assert.Throws<ArgumentOutOfRangeException>(() => rule.Filter[Guid.NewGuid()]);
        }

        [Fact]
        public void SharedMappingSettingsTravelWithTheirPair()
        {
            var pair = new LinkedObjectTypesPair(Guid.NewGuid(), Guid.NewGuid());
            var settings = new SharedMappingSettings(pair) { SharedConnection1Id = Guid.NewGuid(), SharedLinkedObjectTypesPairId = Guid.NewGuid() };
            pair.SharedMappingSettingsCollection.Add(settings);

            var copy = pair.Clone().SharedMappingSettingsCollection.Single();

            Assert.Equal(settings.SharedConnection1Id, copy.SharedConnection1Id);
            Assert.Equal(settings.SharedLinkedObjectTypesPairId, copy.SharedLinkedObjectTypesPairId);
            Assert.Equal(pair.Connection2Id, copy.Connection2Id);
        }

        [Fact]
        public void RuleListsSplitIntoForwardBackAndNestedRules()
        {
            var rules = new AttributeGenerationRuleCollection();
            var forward = new AttributeGenerationRule(ValueGenerationRuleFactory.CreateNullValueRule(), "a");
            var back = new AttributeGenerationRule(ValueGenerationRuleFactory.CreateNullValueRule(), "b") { IsReverseSyncRule = true };
            var nested = new AttributeGenerationRule(ValueGenerationRuleFactory.CreateNullValueRule(), ObjectRule.CreateParentContainerRule(), "c");
            rules.Add(forward);
            rules.Add(back);
            rules.Add(nested);

            Assert.Equal(new[] { back }, rules.BackSyncRules());
            Assert.Equal(new[] { forward, nested }, rules.ExceptBackSyncRules());
            Assert.Equal(new[] { nested }, rules.NestedOperationsRules());
            Assert.Equal(new[] { nested }, rules.WhereTargetObjectRuleEquals(ObjectRule.CreateParentContainerRule()));
        }
    }
}
