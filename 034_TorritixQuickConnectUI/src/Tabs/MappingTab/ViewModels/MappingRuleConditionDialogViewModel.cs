/*
 * Backs a dialog that edits one mapping condition, which is a pair of value-generation rules for
 * the source side and the target side of a mapping pair. Each side keeps its own list of candidate
 * rules. A list starts with an attribute-value rule and a by-rule rule, then gets one extension
 * rule per installed extension adapter. The constructors pick the shown rule for each side from
 * that list, and the two commands open the editor that matches the current rule's type. The editor
 * changes the rule object in place and then re-raises notifications so the bound text is rebuilt.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.BasicControls;
using Torritix.QuickConnect.UI.BasicControls.ViewModels;
using Torritix.QuickConnect.UI.ConfigurationManagers;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using NLog;

namespace Torritix.QuickConnect.UI.Tabs.MappingTab.ViewModels
{
    public class MappingRuleConditionDialogViewModel : ViewModelBase
    {
        private readonly MappingPairData _mappingPairData;

        public MappingPairData MappingPairData
        {
            get { return _mappingPairData; }
        }

        #region Properties

        /// <summary>
        /// Indicates whether multievaluation can be enabled for Attribute To Attribute mapping
        /// </summary>
        private bool _canUseOR = true;
        /// <summary>
        /// Set once in the constructor: the editing constructor passes false, so it is only true
        /// when the new-condition constructor is called with true. Setting it raises no change
        /// notification.
        /// </summary>
        public bool CanUseOR
        {
            get
            {
                return _canUseOR;
            }
            set
            {
                _canUseOR = value;
            }
        }
        
        /// <summary>
        /// Indicates whether multievaluation is enabled for Attribute To Attribute mapping
        /// </summary>
        private bool _applyOR = true;
        /// <summary>
        /// Starts true and is only overwritten by the editing constructor. It is set through the
        /// field there, so bindings get no notification.
        /// </summary>
        public bool ApplyOR
        {
            get { return _applyOR; }
            set { _applyOR = value; }
        }

        /// <summary>
        /// Candidate rules for the source side, in a fixed order: attribute value at index 0,
        /// by-rule at index 1, then extension rules appended by FillExtensionsRules. The
        /// constructors replace an entry with the rule actually being edited, so the selected rule
        /// and its cache entry are the same object.
        /// </summary>
        readonly List<ValueGenerationRule> _sourcePartsCache = new List<ValueGenerationRule>
                                                              {
                                                                  ValueGenerationRuleFactory.CreateAttributeValueRule(),
                                                                  ValueGenerationRuleFactory.CreateByRuleValueRule()
                                                              };
        public List<ValueGenerationRule> SourcePartsCache
        {
            get { return _sourcePartsCache; }
        }

        /// <summary>
        /// A separate list from the source side, so the two sides never share a rule instance and
        /// editing one side cannot change the other.
        /// </summary>
        readonly List<ValueGenerationRule> _targetPartsCache = new List<ValueGenerationRule>
                                                              {
                                                                  ValueGenerationRuleFactory.CreateAttributeValueRule(),
                                                                  ValueGenerationRuleFactory.CreateByRuleValueRule()
                                                              };
        public List<ValueGenerationRule> TargetPartsCache
        {
            get { return _targetPartsCache; }
        }
        private ValueGenerationRule _sourceRule;
        /// <summary>
        /// Source rule, view model property
        /// </summary>
        public ValueGenerationRule SourceRule
        {
            get
            {
                return _sourceRule;
            }
            set
            {
                // The rule object is stored as given, not copied, so later edits in AddEdit change
                // it directly. The text property is notified too because it is computed from this
                // field.
                _sourceRule = value;
                Notify("SourceRule");
                Notify("SourceRuleText");
            }
        }
        /// <summary>
        /// Source rule textual representation
        /// </summary>
        public string SourceRuleText
        {
            get
            {
                var lblText = string.Empty;
                // A null rule yields an empty string rather than an exception.
                if (_sourceRule != null)
                {
                    if (_sourceRule.RuleType == ValueGenerationRuleType.AttributeValue)
                    {
                        // For attribute-value rules the label is built from the attribute name
                        // plus its schema definition, looked up among the source connection's
                        // attributes for SourceObjectType. Other rule types show their own
                        // DisplayView.
                        var attrName = _sourceRule.AsAttributeValueRule.SourceAttributeName;
                        var attrDef = SchemaRepresentationHelper.GetAttributeSchemaByName(attrName,
                            _mappingPairData.SourceConnectionData.GetAttributes(
                                _mappingPairData.SourceObjectType));
                        lblText = SchemaRepresentationHelper.GetAttributeRepresentation(attrName,
                            attrDef);
                    }
                    else
                    {
                        lblText = _sourceRule.DisplayView;
                    }
                }
                return lblText;
            }
        }

        private ValueGenerationRule _targetRule;
        /// <summary>
        /// Target rule, view model
        /// </summary>
        public ValueGenerationRule TargetRule
        {
            get
            {
                return _targetRule;
            }
            set
            {
                _targetRule = value;
                Notify("TargetRule");
                Notify("TargetRuleText");
            }
        }

        /// <summary>
        /// Target rule textual representation
        /// </summary>
        public string TargetRuleText
        {
            get
            {
                var lblText = string.Empty;
                if (_targetRule != null)
                {
                    if (_targetRule.RuleType == ValueGenerationRuleType.AttributeValue)
                    {
                        // Attribute-value rules keep their attribute name in SourceAttributeName
                        // on both sides. Here it is resolved against the target connection's
                        // attributes for TargetObjectType.
                        var attrName = _targetRule.AsAttributeValueRule.SourceAttributeName;
                        var attrDef = SchemaRepresentationHelper.GetAttributeSchemaByName(attrName,
                            _mappingPairData.TargetConnectionData.GetAttributes(
                                _mappingPairData.TargetObjectType));
                        lblText = SchemaRepresentationHelper.GetAttributeRepresentation(attrName,
                            attrDef);
                    }
                    else
                    {
                        lblText = _targetRule.DisplayView;
                    }
                }
                return lblText;
            }
        }

        private ICommand _addEditSourceRuleCommand;
        public ICommand AddEditSourceRuleCommand
        {
            // Created on first access and cached. Both commands ignore the parameter and differ
            // only in the side flag passed to AddEdit.
            get { return _addEditSourceRuleCommand ?? (_addEditSourceRuleCommand = new DelegateCommand<object>(o => AddEdit(true))); }
        }

        private ICommand _addEditTargetRuleCommand;
        public ICommand AddEditTargetRuleCommand
        {
            get { return _addEditTargetRuleCommand ?? (_addEditTargetRuleCommand = new DelegateCommand<object>(o => AddEdit(false))); }
        }
        #endregion

        /// <summary>
        /// Validation
        /// </summary>
        /// <returns>Returns true if configuration passed validation successfully, otherwise returns false</returns>
        public override bool Validate()
        {
            // Both sides must hold a rule. If either is missing, the shared unfilled warning is
            // shown before returning false.
            if (_sourceRule == null || _targetRule == null)
            {
                ConfigurationValidator.ShowUnfilledWarning();
                return false;
            }
            return true;
        }

        public MappingRuleConditionDialogViewModel(MappingPairData mappingPairData,
            bool canUseOR)
        {
            _mappingPairData = mappingPairData;
            CanUseOR = canUseOR;
            // Extension entries must be in the caches before the initial selection, so that a rule
            // of extension type can be matched to an index.
            FillExtensionsRules();
            // A new condition starts with the attribute-value rule, index 0, on both sides. The
            // attribute name is not filled yet at that point.
            InitialSetSourceRule(_sourcePartsCache[0]);
            InitialSetTargetRule(_targetPartsCache[0]);
        }

        /// <summary>
        /// Constructor of ViewModel for existing MappingRule and MappingPair
        /// </summary>
        /// <param name="mappingPairData">Mapping pair configuration</param>
        /// <param name="srcRule">Current source rule</param>
        /// <param name="targetRule">Current target rule</param>
        /// <param name="isORApplied">Indicates whether multievaluation is enabled</param>
        public MappingRuleConditionDialogViewModel(MappingPairData mappingPairData, ValueGenerationRule srcRule, ValueGenerationRule targetRule, bool isORApplied)
            : this(mappingPairData, false)
        {
            _applyOR = isORApplied;
            InitialSetSourceRule(srcRule);
            InitialSetTargetRule(targetRule);
        }
        private void FillExtensionsRules()
        {
            // Each adapter registered for value-generation rules adds one entry to each side. For
            // example, two adapters give both lists four entries.
            var extAdapters = LocalConfiguration.ExtensionsManager.GetExtensionAdapters(ExtensionTargets.ValueGenerationRule);
            foreach (var extAdapter in extAdapters)
            {
                AddExtensionToRulesCache(_sourcePartsCache, extAdapter.Id);
                AddExtensionToRulesCache(_targetPartsCache, extAdapter.Id);
            }
        }

        private void AddExtensionToRulesCache(List<ValueGenerationRule> coll, string id)
        {
            // The new rule carries only the adapter id. Its full configuration is attached later,
            // when the extension UI is confirmed in AddEdit.
            var rule = ValueGenerationRuleFactory.CreateExtensionRule();
            rule.AsExtensionRule.Extension = new ExtensionCommand()
            {
                Id = id
            };
            coll.Add(rule);
        }

        /// <summary>
        /// Checks whether existing rule is in the cache and puts it to the UI
        /// </summary>
        /// <param name="rule">Source rule</param>
        private void InitialSetSourceRule(ValueGenerationRule rule)
        {
            // A negative index leaves both the cache and the current selection unchanged.
            // Otherwise the found slot is overwritten with the given rule object and the rule is
            // published through the SourceRule setter.
            var idx = ExtensionsHelper.FindIndexByRuleType(_sourcePartsCache, rule);
            if (idx >= 0)
            {
                _sourcePartsCache[idx] = rule;
                SourceRule = rule;
            }
        }

        /// <summary>
        /// Checks whether existing rule is in the cache and puts it to the UI
        /// </summary>
        /// <param name="rule">Target rule</param>
        private void InitialSetTargetRule(ValueGenerationRule rule)
        {
            // Same matching as the source side, applied to the target cache and TargetRule.
            var idx = ExtensionsHelper.FindIndexByRuleType(_targetPartsCache, rule);
            if (idx >= 0)
            {
                _targetPartsCache[idx] = rule;
                TargetRule = rule;
            }
        }

        /// <summary>
        /// Refreshes view
        /// </summary>
        /// <param name="sourceRule">A choice between source and target rules</param>
        private void RefreshRule(bool sourceRule)
        {
            // AddEdit changes rule objects in place without calling the property setters, so these
            // notifications are the only way the bound rule and its text get refreshed.
            if (sourceRule)
            {
                Notify("SourceRuleText");
                Notify("SourceRule");
            }
            else
            {
                Notify("TargetRuleText");
                Notify("TargetRule");
            }
        }

        private void AddEdit(bool isSource)
        {
            // The attribute lists are named from the edited side's point of view. When isSource is
            // false, "source" means the target connection and "target" means the source
            // connection. For a target edit, for example, sourceObjAttributes is read from
            // TargetConnectionData using TargetClassSchema.Name.
            var sourceObjAttributes = isSource ? _mappingPairData.SourceConnectionData.GetAttributes(
                _mappingPairData.SourceClassSchema.Name) : _mappingPairData.TargetConnectionData.GetAttributes(
                _mappingPairData.TargetClassSchema.Name);
            var targetObjAttributes = isSource ? _mappingPairData.TargetConnectionData.GetAttributes(
                _mappingPairData.TargetClassSchema.Name) : _mappingPairData.SourceConnectionData.GetAttributes(
                _mappingPairData.SourceClassSchema.Name);
            ValueGenerationRule currentRule = isSource ? SourceRule : TargetRule;

            ValueGenerationRule otherSideRule = isSource ? TargetRule : SourceRule;
            var connectorIcon = isSource ? _mappingPairData.SourceConnectionData.ConnectorIcon : _mappingPairData.TargetConnectionData.ConnectorIcon;
            // Rule types other than the three handled cases do nothing.
            switch (currentRule.RuleType)
            {
                #region AttributeValueRule

                case ValueGenerationRuleType.AttributeValue:
                    {
                        // A null result means the selection dialog was not committed, and then
                        // nothing changes.
                        var newAttrName = ShowAttributeSelection(sourceObjAttributes, connectorIcon);
                        if (newAttrName != null)
                        {//apply user new attr selection
                            currentRule.AsAttributeValueRule.SourceAttributeName = newAttrName.Name;
                            RefreshRule(isSource);//refreshes rules view
                            // The other side is filled automatically only when it is an
                            // attribute-value rule with no attribute chosen yet. An attribute
                            // picked earlier on the other side is never overwritten.
                            if (otherSideRule.RuleType == ValueGenerationRuleType.AttributeValue && string.IsNullOrEmpty(otherSideRule.AsAttributeValueRule.SourceAttributeName))
                            {//if other side of rule is empty, try to fill it by guessing the corresponding attr from other side
                                // The helper looks for an attribute on the opposite side that
                                // corresponds to the one just picked. If it finds none, the other
                                // side stays empty.
                                var otherSideAttr = SchemaRepresentationHelper.GetAttributeSchemaByAnotherSideAttributeSchema(
                                    newAttrName,
                                    targetObjAttributes);
                                if (otherSideAttr != null)
                                {
                                    otherSideRule.AsAttributeValueRule.SourceAttributeName = otherSideAttr.Name;
                                    // The other side's rule was also changed in place, so it needs
                                    // its own refresh with the inverted flag.
                                    RefreshRule(!isSource);
                                }
                            }
                        }

                        break;
                    }

                #endregion

                #region ByRuleValueRule

                case ValueGenerationRuleType.Rule:
                    {
                        // The dialog edits a clone, so cancelling leaves the current rule
                        // untouched.
                        var vm = new AttributeRuleData()
                        {
                            ObjectSchema = sourceObjAttributes,
                            ConnectorIcon = connectorIcon,
                            Rule = currentRule.Clone(),
                        };

                        var dlgResult = CommonDialog.ShowDialog(new AttributeRuleConfigurationDialog(), vm, "Configure Generation Rule", CommonDialogTypes.CommitCancel);
                        if (dlgResult == true)
                        {
                            // On commit only InnerRule is copied back. The current rule object
                            // keeps its identity, so its cache entry stays the same object as the
                            // selected rule.
                            currentRule.InnerRule = vm.Rule.InnerRule;
                            RefreshRule(isSource);
                        }
                    }
                    break;

                #endregion

                #region ExtensionValueRule

                case ValueGenerationRuleType.Extension:
                    {
                        // A fresh adapter is created from the stored extension command and loaded
                        // with that configuration before its UI is shown.
                        var ext = LocalConfiguration.ExtensionsManager.CreateExtensionAdapter(currentRule.AsExtensionRule.Extension);
                        ext.SetConfiguration(currentRule.AsExtensionRule.Extension);
                        if (ExtensionsHelper.ShowExtensionUI(ext))
                        {
                            // When the extension UI reports success, the adapter's configuration
                            // replaces the stored extension command. Otherwise the previous
                            // command is kept.
                            var cfg = ext.GetConfiguration();
                            currentRule.AsExtensionRule.Extension = cfg;
                            RefreshRule(isSource);
                        }
                    }
                    break;
                #endregion
            }
        }

        private static Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shows the attribute picker for the given schema with the connector's icon, and returns
        /// the picked definition only when the dialog result is true. A false or null result both
        /// return null.
        /// </summary>
        private AttributeSchemaDefinition ShowAttributeSelection(AttributeSchemaCollection attrSchema, System.Windows.Media.ImageSource connectorIcon)
        {
            var attrSelVm = new AttributesSelectionDialogViewModel(attrSchema);
         
            var attrSelDlg = new AttributesSelectionDialog
            {
                PageIcon = connectorIcon
            };

            var dlgResult = CommonDialog.ShowDialog(attrSelDlg, attrSelVm, "Select attribute",
                                                    CommonDialogTypes.CommitCancel);

            if (dlgResult == true)
            {
                return attrSelVm.SelectedAttribute;
            }
            return null;
        }
    }
}
