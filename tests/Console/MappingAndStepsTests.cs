using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.Common.Configuration2;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.Tabs.WorkflowsTab;
using Xunit;

namespace Torritix.QuickConnect.Tests.Console
{
    /// <summary>
    /// Mapping tab (rule condition dialog, rule scopes) and workflow steps (provisioning step's
    /// naming and container, step editor's container list and rule copy/paste): each view is joined
    /// to what its code reads, and the configuration it edits is what the service is sent.
    /// </summary>
    public class MappingAndStepsTests
    {
        private const string Mapping = "034_TorritixQuickConnectUI/src/Tabs/MappingTab/";
        private const string Workflows = "034_TorritixQuickConnectUI/src/Tabs/WorkflowsTab/";

        [Fact]
        public void ConditionDialogSidesShowSelectAndEditTheirOwnRule()
        {
            var view = Xaml.Load(Mapping + "MappingRuleConditionDialog.xaml");
            foreach (var side in new[] { new[] { "Left", "Source" }, new[] { "Right", "Target" } })
            {
                Assert.Equal("{Binding " + side[1] + "PartsCache}", Xaml.Attribute(view, "btn" + side[0], "ItemsSource"));
                Assert.Equal("{Binding " + side[1] + "Rule}", Xaml.Attribute(view, "btn" + side[0], "SelectedItem"));
                Assert.Equal("{Binding AddEdit" + side[1] + "RuleCommand}", Xaml.Attribute(view, "btn" + side[0], "Command"));
                Assert.Equal("{Binding " + side[1] + "RuleText, Mode=OneWay}", Xaml.Attribute(view, "txt" + side[0], "Text"));
            }
        }

        [Fact]
        public void ConditionIsSavedUnderTheConnectionEachSideWasChosenFor()
        {
            Guid left = Guid.NewGuid(), right = Guid.NewGuid();
            var inner = new LinkedObjectTypesPair(right, left);
            var pair = new OrientedLinkedObjectTypesPair(inner, left, right);

            // as MappingPairPageViewModel.AddCondition adds the dialog's rules
            var condition = pair.CreateNewMappingCondition();
            condition.LeftValueRule = ValueGenerationRuleFactory.CreateByRuleValueRule();
            condition.RightValueRule = ValueGenerationRuleFactory.CreateAttributeValueRule();
            condition.RightValueRule.AsAttributeValueRule.SourceAttributeName = "mail";
            var rule = pair.CreateNewMappingRule();
            rule.Add(condition);
            pair.MappingRules.Add(rule);

            var sent = DataContractSerializationTools.Deserialize<LinkedObjectTypesPair>(DataContractSerializationTools.Serialize(inner));
            var saved = sent.MappingRules.Single().Single();
            Assert.Equal(ValueGenerationRuleType.Rule, saved.ValueRule[left].RuleType);
            Assert.Equal("mail", saved.ValueRule[right].AsAttributeValueRule.SourceAttributeName);
        }

        [Fact]
        public void ScopeButtonsPassTheMappingRuleTheyBelongTo()
        {
            var view = Xaml.Load(Mapping + "MappingPairPage.xaml");
            var rules = Xaml.Element(view, "listMappingRules");
            foreach (var command in new[] { "SetLeftScopesCommand", "SetRightScopesCommand" })
            {
                var button = view.Descendants().Single(e => ((string)e.Attribute("Command") ?? "").Contains(command));
                Assert.Contains(button.Ancestors(), a => a.Name.LocalName == "ItemsControl.ItemTemplate" && a.Parent == rules);
                Assert.Equal("{Binding}", (string)button.Attribute("CommandParameter"));
            }
        }

        [Fact]
        public void ScopesOfAMappingRuleAreKeptForTheirOwnConnection()
        {
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            var inner = new LinkedObjectTypesPair(a, b);
            var fromB = new OrientedLinkedObjectTypesPair(inner, b, a);
            var rule = fromB.CreateNewMappingRule();

            // the scopes dialog edits the rule's own list for the connection it was opened for
            rule.InnerRule.Containers[rule.LeftConnectionId].Add(new ContainerNode("OU=Staff,DC=example,DC=local"));

            Assert.True(rule.IsLeftScopesCustom);
            Assert.False(rule.IsRightScopesCustom);
            var fromA = new OrientedMappingRule(rule.InnerRule, new OrientedLinkedObjectTypesPair(inner, a, b));
            Assert.True(fromA.IsRightScopesCustom);
            Assert.False(fromA.IsLeftScopesCustom);
        }

        [Fact]
        public void ProvisioningTargetPageSetsTheNamingAndContainerItsCheckReads()
        {
            var view = Xaml.Load(Workflows + "AddStep/Provision.xaml");
            var step = new WorkflowStep { StepSyncSettings = SyncSettingsFactory.CreateProvisionSyncSettings() };

            // the paths Provision_Page2.Validate reads, on the step the page's WorkflowStepData holds
            Assert.Equal("{Binding Step.StepSyncSettings.AsProvisionSyncSettings.NameGenerationRules}", Xaml.Attribute(view, "ctrlNaming", "AttributeRules"));
            Assert.Equal("{Binding Step.StepSyncSettings.AsProvisionSyncSettings.TargetContainer}", Xaml.Attribute(view, "ctrlContainer", "SelectedContainerRule"));
            var naming = ValueGenerationRuleFactory.CreateAttributeValueRule();
            naming.AsAttributeValueRule.SourceAttributeName = "sAMAccountName";
            step.StepSyncSettings.AsProvisionSyncSettings.NameGenerationRules.Add(naming);
            step.StepSyncSettings.AsProvisionSyncSettings.TargetContainer = new ContainerRule(new ContainerNode("OU=New,DC=example,DC=local"));

            var sent = DataContractSerializationTools.Deserialize<WorkflowStep>(DataContractSerializationTools.Serialize(step)).StepSyncSettings.AsProvisionSyncSettings;
            Assert.Equal("sAMAccountName", sent.NameGenerationRules.Single().AsAttributeValueRule.SourceAttributeName);
            Assert.Equal("OU=New,DC=example,DC=local", sent.TargetContainer.FixedContainer.ContainerId);
        }

        [Fact]
        public void StepEditorListsRaiseTheCommandsTheirCodeHandles()
        {
            var containers = Xaml.Load(Workflows + "FilterContainerControl.xaml");
            Assert.Equal("cmd:ConfigurationCommands.CommandAddDNContainer", Xaml.Attribute(containers, "btnAdd", "Command"));
            Assert.Equal("cmd:ConfigurationCommands.CommandRemoveDNContainer", Xaml.Attribute(containers, "btnRemove", "Command"));

            var rules = Xaml.Load(Workflows + "AttributeRulesControl.xaml");
            Assert.Equal("SplitButton2_CommandsCanExecute", Xaml.Attribute(rules, "comboOther", "CommandsCanExecute"));
        }

        [Fact]
        public void CopiedRulesPasteBackAsTheSameRules()
        {
            var rule = new AttributeGenerationRule(ValueGenerationRuleFactory.CreateAttributeValueRule(), "displayName");
            rule.ValueRule.AsAttributeValueRule.SourceAttributeName = "cn";

            var pasted = AttributeRulesManager.DeserializeRules(AttributeRulesManager.SerializeRules(new List<AttributeGenerationRule> { rule }));

            // Paste keeps the named rules and skips one whose XML the list already holds
            Assert.Equal("displayName", pasted.Single().TargetAttributeName);
            Assert.Equal(rule.XmlRepresentation, pasted.Single().XmlRepresentation);
            Assert.Null(AttributeRulesManager.DeserializeRules(string.Empty));
        }
    }
}
