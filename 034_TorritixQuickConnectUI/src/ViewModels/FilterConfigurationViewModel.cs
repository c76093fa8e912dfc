/*
 * Builds one filter Condition from three parts: a rule that produces a value, a ConditionOperator
 * and a compared value. The rule is picked from _rulesCache, which holds an attribute-value rule,
 * a by-rule rule and one extension rule for each registered extension adapter. AddEditRule opens
 * the editor that fits the current rule type. Choosing an object type loads that class's
 * attributes from ConnectionData, which attribute rules then use for choice and display. Validate
 * checks the settings in a fixed order, and ConfiguredCondition packs them into a new Condition.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Input;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.BasicControls;
using Torritix.QuickConnect.UI.BasicControls.ViewModels;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;


namespace Torritix.QuickConnect.UI.ViewModels
{
    public class FilterConfigurationViewModel : ViewModelBase
    {
        public bool CanUseOR
        {
            get { return _canUseOR; }
            set { _canUseOR = value; }
        }

        public bool ApplyOR
        {
            get { return _applyOR; }
            set { _applyOR = value; }
        }

        private bool _canUseOR = true;
        private bool _applyOR = true;

        public ConnectionData ConnectionData
        {
            get { return _connectionData; }
            set { _connectionData = value; }
        }

        /// <summary>
        /// Setting the operator also decides whether a value can be entered. An operator outside
        /// the six handled ones throws ArgumentOutOfRangeException from this setter.
        /// </summary>
        public ConditionOperator Operator
        {
            get { return _operator; }
            set
            {
                _operator = value;
                OperatorChangedHandler();
            }
        }

        private bool _conditionValueCanBeSet = true;
        public bool ConditionValueCanBeSet
        {
            get { return _conditionValueCanBeSet; }
            set
            {
                _conditionValueCanBeSet = value;
                Notify("ConditionValueCanBeSet");
            }
        }

        public string ConditionValue
        {
            get { return _conditionValue; }
            set { _conditionValue = value; }
        }


        public IList<string> RecentlySelectedObjects
        {
            get { return _recentlySelectedObjects; }
            set { _recentlySelectedObjects = value; }
        }


        /// <summary>
        /// A new object type clears the attributes of the old one. ResetAttributes reloads them
        /// from the connection data, or sets them to null when the name is null or empty.
        /// </summary>
        public string SelectedObject
        {
            get { return _selectedObject; }
            set
            {
                _selectedObject = value;
                Notify("SelectedObject");
                Notify("ObjectIsSelectedOrNotUsed");
                ResetAttributes();
            }
        }

        public bool CanSelectObject
        {
            get { return _canSelectObject; }
            set { _canSelectObject = value; }
        }

        /// <summary>
        /// True when object selection is turned off or a name has been chosen. For example,
        /// CanSelectObject false with no object gives true, while CanSelectObject true with a null
        /// object gives false.
        /// </summary>
        public bool ObjectIsSelectedOrNotUsed
        {
            get { return (!_canSelectObject || _selectedObject != null); }
        }

        public List<ValueGenerationRule> RulesCache
        {
            get { return _rulesCache; }
        }

        public ValueGenerationRule Rule
        {
            get { return _rule; }
            set
            {
                _rule = value;
                RefreshRule();
            }
        }

        /// <summary>
        /// An attribute-value rule is shown by looking up its source attribute in the current
        /// attributes, so its text depends on the selected object. Any other rule shows its own
        /// DisplayView.
        /// </summary>
        public string RuleText
        {
            get
            {
                string strRes = string.Empty;
                if (_rule.RuleType == ValueGenerationRuleType.AttributeValue)
                {
                    string attributeName = _rule.AsAttributeValueRule.SourceAttributeName;
                    AttributeSchemaDefinition attribute = SchemaRepresentationHelper.GetAttributeSchemaByName(attributeName, _attributes);
                    strRes = SchemaRepresentationHelper.GetAttributeRepresentation(attributeName, attribute);
                }
                else
                    strRes = _rule.DisplayView;
                return strRes;
            }
        }

        public Condition ConfiguredCondition
        {
            get
            {
                // Presence operators test only whether the value exists, so the entered value is
                // dropped and an empty string is stored in its place.
                string conditionValue = string.Empty;
                switch (Operator)
                {
                    case ConditionOperator.IsNotPresent:
                    case ConditionOperator.IsPresent:
                        break;
                    default:
                        conditionValue = _conditionValue;
                        break;
                }
                return new Condition(_rule, _operator, conditionValue);
            }
        }

        /// <summary>
        /// Raises change notifications for both the text and the rule, since edits change the rule
        /// in place and the text is derived from it.
        /// </summary>
        private void RefreshRule()
        {
            Notify("RuleText");
            Notify("Rule");
        }


        public ICommand SelectObjectTypeCommand
        {
            get
            {
                if (_selectObjectTypeCommand == null)
                {
                    _selectObjectTypeCommand = new DelegateCommand<object>(delegate(object o)
                    {
                        SelectObjectType();
                    });
                }
                return _selectObjectTypeCommand;
            }
        }


        public ICommand AddEditRuleCommand
        {
            get
            {
                if (_addEditRuleCommand == null)
                {
                    _addEditRuleCommand = new DelegateCommand<object>(delegate(object o)
                    {
                        AddEditRule();
                    });
                }
                return _addEditRuleCommand;
            }
        }

        /// <summary>
        /// Entry 0 is the attribute-value rule that a new view model starts with, and entry 1 is
        /// the by-rule rule; extension rules are appended after them.
        /// </summary>
        private readonly List<ValueGenerationRule> _rulesCache = new List<ValueGenerationRule>()
                                                                     {
                                                                         ValueGenerationRuleFactory.CreateAttributeValueRule(),
                                                                         ValueGenerationRuleFactory.CreateByRuleValueRule()
                                                                     };


        public FilterConfigurationViewModel()
        {
            // Extensions are appended before index 0 is chosen. The first two entries are fixed,
            // so the default stays the attribute-value rule.
            FillExtensionsRules();

            _rule = _rulesCache[0];
        }


        public FilterConfigurationViewModel(Condition condition)
            : this()
        {
            _rule = condition.SourceRule;
            // The condition's own rule replaces the cache entry of the same type, so the list
            // holds the instance being edited and selecting it keeps its settings.
            _rulesCache[ExtensionsHelper.FindIndexByRuleType(_rulesCache, Rule)] = Rule;
            _conditionValue = condition.Value;
            // The value is set on the field first. The operator then goes through its setter,
            // which updates ConditionValueCanBeSet and may throw for an unhandled operator.
            Operator = condition.Operator;
        }

        private void FillExtensionsRules()
        {
            // Each adapter registered for value generation rules adds one extension rule that
            // carries only the adapter's Id; its configuration is filled later in AddEditRule.
            var extAdapters = LocalConfiguration.ExtensionsManager.GetExtensionAdapters(ExtensionTargets.ValueGenerationRule);
            foreach (IExtensionAdapter extAdapter in extAdapters)
            {
                AddExtensionToRulesCache(_rulesCache, extAdapter.Id);
            }
        }

        private void AddExtensionToRulesCache(List<ValueGenerationRule> coll, string id)
        {
            var r = ValueGenerationRuleFactory.CreateExtensionRule();
            r.AsExtensionRule.Extension = new ExtensionCommand { Id = id };
            coll.Add(r);
        }


        private void SelectObjectType()
        {
            // Nothing happens without connection data or schema classes. On OK the chosen class
            // name is added to RecentlySelectedObjects, which must already be set, and that list's
            // view is refreshed. SelectedObject is assigned last, which reloads the attributes.
            if (_connectionData != null && _connectionData.ConnectorSchemaClasses != null)
            {
                var page = new ClassSelectionDialog() { PageIcon = ConnectionData.ConnectorIcon };
                var dlgModel = new ClassSelectionDialogViewModel(_connectionData.ConnectorSchemaClasses);
                if (CommonDialog.ShowDialog(page, dlgModel) == true)
                {
                    RecentlySelectedObjects.Add(dlgModel.SelectedClass.Name);
                    CollectionViewSource.GetDefaultView(RecentlySelectedObjects).Refresh();

                    SelectedObject = dlgModel.SelectedClass.Name;
                }
            }
        }

        private void AddEditRule()
        {
            switch (_rule.RuleType)
            {
                case ValueGenerationRuleType.AttributeValue:
                {
                    // The attribute picker needs the attributes of a selected object; with none
                    // loaded, the command does nothing.
                    if (_attributes != null)
                    {
                        var dlgModel = new AttributesSelectionDialogViewModel(_attributes);
                        var page = new AttributesSelectionDialog() { PageIcon = ConnectionData.ConnectorIcon };
                        if (CommonDialog.ShowDialog(page, dlgModel) == true)
                        {
                            _rule.AsAttributeValueRule.SourceAttributeName = dlgModel.SelectedAttribute.Name;
                            RefreshRule();
                        }
                    }
                    break;
                }
                case ValueGenerationRuleType.Rule:
                {
                    // The rule dialog edits a clone, and only its InnerRule is copied back on OK,
                    // so cancelling leaves the current rule unchanged.
                    var dlgModel = new AttributeRuleData()
                                       {
                                           ObjectSchema = _attributes,
                                           ConnectorIcon = ConnectionData.ConnectorIcon,
                                           Rule = _rule.Clone()
                                       };
                    if (CommonDialog.ShowDialog(new AttributeRuleConfigurationDialog(), dlgModel) == true)
                    {
                        _rule.InnerRule = dlgModel.Rule.InnerRule;
                        RefreshRule();
                    }
                    break;
                }
                case ValueGenerationRuleType.Extension:
                {
                    // A new adapter is created from the stored extension and given its
                    // configuration. After its UI reports success, the adapter's configuration
                    // replaces the stored one.
                    var extAdapter = LocalConfiguration.ExtensionsManager.CreateExtensionAdapter(_rule.AsExtensionRule.Extension);
                    extAdapter.SetConfiguration(_rule.AsExtensionRule.Extension);
                    if (ExtensionsHelper.ShowExtensionUI(extAdapter))
                    {
                        var item = extAdapter.GetConfiguration();
                        _rule.AsExtensionRule.Extension = item;
                        RefreshRule();
                    }
                    break;
                }
            }
        }

        private void ResetAttributes()
        {
            AttributeSchemaCollection attributes = null;
            if (_connectionData != null && _connectionData.ConnectorSchemaClasses != null && !string.IsNullOrEmpty(_selectedObject))
            {
                attributes = _connectionData.GetAttributes(_selectedObject);
            }

            _attributes = attributes;
        }
        /// <summary>
        /// Operators that compare a value enable value entry, while IsPresent and IsNotPresent
        /// disable it because they take no value.
        /// </summary>
        private void OperatorChangedHandler()
        {
            switch (_operator)
            {
                case ConditionOperator.Equals:
                case ConditionOperator.NotEqual:
                case ConditionOperator.Contains:
                case ConditionOperator.BeginsWith:
                    ConditionValueCanBeSet = true;
                    break;

                case ConditionOperator.IsNotPresent:
                case ConditionOperator.IsPresent:
                    ConditionValueCanBeSet = false;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Checks stop at the first failure, each showing a message and returning false. The order
        /// is: object type, then attribute name for attribute rules, then at least one rule entry
        /// for by-rule rules, then a non-empty value unless the operator is a presence test. Errors
        /// is cleared and res stays true, so passing every check returns true.
        /// </summary>
        public override bool Validate()
        {
            Errors.Clear();
            bool res = true;

            if (!ObjectIsSelectedOrNotUsed)
            {
                QCMessageBox.Show("Please, choose the object type", "Object type is not selected");
                return false;
            }

            if (_rule.RuleType == ValueGenerationRuleType.AttributeValue && string.IsNullOrEmpty(_rule.AsAttributeValueRule.SourceAttributeName))
            {
                QCMessageBox.Show("Please, configure the attribute name", "Attribute name is not selected");
                return false;
            }

            if (_rule.RuleType == ValueGenerationRuleType.Rule && _rule.AsByRuleValueRule.RuleEntries.Count == 0)
            {
                QCMessageBox.Show("Please, configure the rule", "Rule is not configured");
                return false;
            }

            switch (Operator)
            {
                case ConditionOperator.IsNotPresent:
                case ConditionOperator.IsPresent:
                    break;
                default:
                    if (string.IsNullOrEmpty(ConditionValue))
                    {
                        QCMessageBox.Show("Please, configure the value", "Value is not set");
                        return false;
                    }
                    break;
            }
            return res;
        }

        #region Fields

        private ConnectionData _connectionData;
        private AttributeSchemaCollection _attributes;
        private ConditionOperator _operator;
        private string _conditionValue;
        /// <summary>
        /// Assigned only from outside through RecentlySelectedObjects; SelectObjectType adds to it.
        /// </summary>
        IList<string> _recentlySelectedObjects;
        private string _selectedObject;
        private bool _canSelectObject;
        private ValueGenerationRule _rule;
        private ICommand _selectObjectTypeCommand;
        private ICommand _addEditRuleCommand;
        #endregion
    }
}
