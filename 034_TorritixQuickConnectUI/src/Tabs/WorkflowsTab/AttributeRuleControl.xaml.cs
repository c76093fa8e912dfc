/*
 * Lets the user pick and configure one value generation rule for an attribute, and exposes the
 * chosen rule as the bindable ConfiguredRule. A fixed list of template rules, with one entry per
 * installed value-generation extension, backs the choices; the add command opens the editor that
 * matches the chosen entry's type. A confirmed edit writes the result to ConfiguredRule, whose
 * change callback keeps ConfiguredRuleIndex pointing at the matching template. On Loaded, an
 * existing ConfiguredRule replaces its template entry, so later edits start from its current
 * values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.UICommon.CommonControls;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
    /// <summary>
    /// Interaction logic for AttributeRuleControl.xaml
    /// </summary>
    public partial class AttributeRuleControl : AdvancedUserControl
    {
        /// <summary>
        /// Every change to this property, including ones from bindings, goes through
        /// ConfiguredRuleChangedCallback to refresh ConfiguredRuleIndex.
        /// </summary>
        public static readonly DependencyProperty ConfiguredRuleProperty =
            DependencyProperty.Register("ConfiguredRule",
                                        typeof(ValueGenerationRule), typeof(AttributeRuleControl), new PropertyMetadata(ConfiguredRuleChangedCallback));
       
        public ValueGenerationRule ConfiguredRule
        {
            get { return (ValueGenerationRule)GetValue(ConfiguredRuleProperty); }
            set { SetValue(ConfiguredRuleProperty, value); }
        }

        private ICommand _addRuleCommand;

        /// <summary>
        /// Created on first access and reused; the int parameter is a position in the rules cache.
        /// </summary>
        public ICommand AddRuleCommand 
        {
            get 
            {
                if (_addRuleCommand == null)
                    _addRuleCommand
                        = new DelegateCommand<int>(i =>
                            {
                               AddEditRule(_rulesCache[i]);
                            });

                return _addRuleCommand;
            }
        }

        /// <summary>
        /// Position of the configured rule within the rules cache, or -1 when no entry matches;
        /// setting it raises a change notification.
        /// </summary>
        private int _configuredRuleIndex;

        public int ConfiguredRuleIndex
        {
            get { return _configuredRuleIndex; }
            set
            {
                _configuredRuleIndex = value;
                Notify("ConfiguredRuleIndex");
            }
        }

        /// <summary>
        /// Order matters: extension rules are inserted at Count - 2, so the list becomes string
        /// value, by-rule, any extensions, the null placeholder, then the null-value rule. The null
        /// entry is skipped by every index lookup, and choosing it opens no editor.
        /// </summary>
        private readonly List<ValueGenerationRule> _rulesCache = new List<ValueGenerationRule>
                                                                     {
                                                                         ValueGenerationRuleFactory.CreateStringValueRule()
                                                                         ,
                                                                         ValueGenerationRuleFactory
                                                                             .CreateByRuleValueRule()
                                                                         ,
                                                                         null
                                                                         ,
                                                                         ValueGenerationRuleFactory.
                                                                             CreateNullValueRule()
                                                                     };

        public List<ValueGenerationRule> RulesCache
        {
            get { return _rulesCache; }
        }


        public AttributeRuleControl()
        {
            InitializeComponent();
            // The configured rule is matched to the cache only on Loaded, after any binding has
            // supplied it.
            this.Loaded += new RoutedEventHandler(AttributeRuleControl_Loaded);
            FillExtensionsRules();
        }

        void AttributeRuleControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (ConfiguredRule != null)
            {
                // A -1 result leaves the cache untouched but is still published as the selected
                // index.
                int index = GetConfiguredRuleIndex(ConfiguredRule);
                if (index >= 0)
                    _rulesCache[index] = ConfiguredRule;
                ConfiguredRuleIndex = index;
            }
        }

        /// <summary>
        /// With two extensions A and B, the cache ends up as [String, Rule, A, B, null, Null].
        /// </summary>
        private void FillExtensionsRules()
        {
            foreach (IExtensionAdapter extensionAdapter in LocalConfiguration.ExtensionsManager.GetExtensionAdapters(ExtensionTargets.ValueGenerationRule))
            {
                var rule = ValueGenerationRuleFactory.CreateExtensionRule();
                rule.AsExtensionRule.Extension = new ExtensionCommand {Id = extensionAdapter.Id};
                _rulesCache.Insert(_rulesCache.Count - 2, rule);
            }
        }

        /// <summary>
        /// Add Edit rule dialog
        /// </summary>
        /// <param name="rule">rule to configure; nothing happens when null</param>
        private void AddEditRule(ValueGenerationRule rule)
        {
            // Only the by-rule branch reads this data context, for the source connection's
            // attribute schema and icon.
            var step = DataContext as WorkflowStepData;
            if (rule != null)
            {
                switch (rule.RuleType)
                {
                    case ValueGenerationRuleType.StringValue:
                        {
                            var page = new InputStringPage
                                           {
                                               PageTitle = "Set Password",
                                               Description = "Specify user password.",
                                               Value = rule.AsStringValueRule.Value,
                                               ValueDescription = "Password:"
                                           };
                            // The value is written back to the cached template only when the
                            // dialog returns true, so cancelling leaves it unchanged.
                            if (CommonDialog.ShowDialog(page, null) == true)
                            {
                                rule.AsStringValueRule.Value = page.Value;
                                // Publishing a clone keeps later edits to the cached entry from
                                // changing the published rule.
                                ConfiguredRule = rule.Clone();
                            }
                        }
                        break;
                    case ValueGenerationRuleType.Rule:
                        {
                            // The dialog edits a clone; only its inner rule is copied back to the
                            // cached template after confirmation.
                            var rData = new AttributeRuleData
                            {
                                Rule = rule.Clone(),
                                ObjectSchema = step.SourceConnectionData.GetAttributes(step.SourceClassSchema.Name),
                                ConnectorIcon = step.SourceConnectionData.ConnectorIcon
                            };

                            if (CommonDialog.ShowDialog(new AttributeRuleConfigurationDialog(), rData) == true)
                            {
                                rule.InnerRule = rData.Rule.InnerRule;
                                ConfiguredRule = rData.Rule;
                            }
                        }
                        break;
                    case ValueGenerationRuleType.Extension:
                        {
                            // A fresh adapter is built from the stored extension command and
                            // loaded with its current configuration before its UI is shown.
                            var extensionAdapter = LocalConfiguration.ExtensionsManager.CreateExtensionAdapter(rule.AsExtensionRule.Extension);
                            extensionAdapter.SetConfiguration(rule.AsExtensionRule.Extension);
                            if (ExtensionsHelper.ShowExtensionUI(extensionAdapter))
                            {
                                var extension = extensionAdapter.GetConfiguration();
                                rule.AsExtensionRule.Extension = extension;
                                ConfiguredRule = rule.Clone();
                            }
                        }
                        break;
                    case ValueGenerationRuleType.NullValue:
                        {
                            // Clearing the rule makes the change callback select the null-value
                            // entry, since a null rule maps to that entry's index.
                            ConfiguredRule = null;
                        }
                        break;
                }
                // Raised for every non-null rule, whether or not its dialog was confirmed.
                Notify("ConfiguredRule");
            }
        }

        /// <summary>
        /// Returns -1 when nothing matches. A null rule maps to the null-value entry, an extension
        /// rule matches on extension Id, and any other rule matches the first entry of the same
        /// type.
        /// </summary>
        private int GetConfiguredRuleIndex(ValueGenerationRule rule)
        {
            if (rule == null)
            {
                return _rulesCache.FindIndex(r => r != null && r.RuleType == ValueGenerationRuleType.NullValue);
            }
            if (rule.RuleType != ValueGenerationRuleType.Extension)
            {
                return _rulesCache.FindIndex(r => r != null && r.RuleType == rule.RuleType);
            }
            // Two extension rules share one RuleType, so only the Id tells their entries apart.
            return _rulesCache.FindIndex(r => r != null && r.RuleType == ValueGenerationRuleType.Extension && r.AsExtensionRule.Extension.Id.Equals(rule.AsExtensionRule.Extension.Id));
        }

        private static void ConfiguredRuleChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var attributeRuleControl = d as AttributeRuleControl;
            var newRule = e.NewValue as ValueGenerationRule;
            // The index is recomputed from the new value alone, so a rule with no matching entry
            // sets the index to -1.
            attributeRuleControl.ConfiguredRuleIndex = attributeRuleControl.GetConfiguredRuleIndex(newRule);
        }


    }
}
