/*
 * Backs the dialog for one two-way sync attribute rule, which pairs a source attribute, held by
 * the rule's merge value rule, with a target attribute. The attribute pickers draw their lists
 * from the shared SyncDataContext for the selected class on each side. When one side is chosen
 * while the other is still empty, a matching attribute is proposed for the other side. Merge
 * options can be opened only when both chosen attributes are multivalued. Picks write straight
 * into the rule rather than into a copy, and Validate only checks that both names are filled.
 */
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.ServiceModel;
using System.Windows.Input;
using Torritix.QuickConnect.UI.BasicControls.ViewModels;
using Torritix.QuickConnect.UI.BasicControls;
using Torritix.QuickConnect.UI.ConfigurationManagers;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.DataContexts;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels
{
    public class TwoWaySyncRuleDialogViewModel : ViewModelBase
    {
        private readonly AttributeGenerationRule _rule;

        private readonly SyncDataContext _syncContext;

        private ICommand _selectSourceRuleCommand;

        private ICommand _selectTargetAttributeCommand;

        private ICommand _showMergeSettingsCommand;

        public TwoWaySyncRuleDialogViewModel(AttributeGenerationRule rule, SyncDataContext context)
        {
            _syncContext = context;

            // A null rule means a new entry, so a fresh rule backed by a merge value rule is
            // created. Every later member reads ValueRule.AsMergeValueRule.
            if (rule == null)
            {
                rule = new AttributeGenerationRule(ValueGenerationRuleFactory.CreateMergeValueRule());
            }

            _rule = rule;
        }

        public AttributeGenerationRule Rule
        {
            get { return _rule; }
        }

        public SyncDataContext SyncContext
        {
            get { return _syncContext; }
        }

        /// <summary>
        /// True only when both attributes are set, found in their side's attributes for the
        /// selected type, and not single-valued. Each read triggers two attribute fetches.
        /// </summary>
        public bool CanShowMergeSettings
        {
            get
            {
                return IsMultivalued(_rule.ValueRule.AsMergeValueRule.SourceAttributeName,_syncContext.SourceConnectionData,_syncContext.SourceObjectType) 
                    && IsMultivalued(_rule.TargetAttributeName, _syncContext.TargetConnectionData, _syncContext.TargetObjectType);
            }
        }

        public ICommand SelectSourceRuleCommand
        {
            get
            {
                if (_selectSourceRuleCommand == null)
                {
                    // Created once on first access and cached. The command parameter is not used.
                    _selectSourceRuleCommand = new DelegateCommand<object>(p =>
                        {
                            SelectSourceRule();
                        });
                }
                return _selectSourceRuleCommand;
            }
        }

        private void SelectSourceRule()
        {
            var viewModel = new AttributesSelectionDialogViewModel(_syncContext.SourceSchemaAttributes);
            var dialog = new AttributesSelectionDialog {PageIcon = _syncContext.SourceConnectionData.ConnectorIcon};
            
            if (CommonDialog.ShowDialog(dialog, viewModel) == true)
            {
                // The source name is written into the rule right away, before Validate runs.
                _rule.ValueRule.AsMergeValueRule.SourceAttributeName = viewModel.SelectedAttribute.Name;
	        var attrSchema = SchemaRepresentationHelper.
                    GetAttributeSchemaByName(viewModel.SelectedAttribute.Name, _syncContext.SourceSchemaAttributes);

                // The other side is auto-filled only when it is still empty, so an earlier
                // explicit choice is kept. If no matching target attribute is found, the target
                // stays empty.
                if (string.IsNullOrEmpty(_rule.TargetAttributeName))
                {
                    var targetAttrSchema = SchemaRepresentationHelper.
                        GetAttributeSchemaByAnotherSideAttributeSchema(viewModel.SelectedAttribute, _syncContext.TargetSchemaAttributes);
                    if (targetAttrSchema != null)
                    {
                        _rule.TargetAttributeName = targetAttrSchema.Name;
                        Notify("TargetAttributeNameDisplayText");
                    }
                }

                Notify("CanShowMergeSettings");
                Notify("SourceAttributeRuleDisplayText");
            }
        }

        /// <summary>
        /// Returns false for an empty name, for a side whose attributes are null, or for a name
        /// that is not in the collection. Otherwise it reports the inverse of IsSingleValued.
        /// </summary>
        private bool IsMultivalued(string attr, ConnectionData connData, string objectType)
        {           
            if (!string.IsNullOrEmpty(attr))
            {
                var attributes = connData.GetAttributes(objectType);
                AttributeSchemaDefinition attrSchema = null;

                if ((attributes != null) && (attributes.TryGetValue(attr, out attrSchema)))
                {
                    return !attrSchema.IsSingleValued;
                }
            }

            return false;
        }

        public ICommand SelectTargetAttributeCommand
        {
            get
            {
                if (_selectTargetAttributeCommand == null)
                {
                    _selectTargetAttributeCommand = new DelegateCommand<object>(p =>
                        {
                            SelectTargetAttribute();
                        });
                }
                return _selectTargetAttributeCommand;
            }
        }

        private void SelectTargetAttribute()
        {
            var viewModel = new AttributesSelectionDialogViewModel(_syncContext.TargetSchemaAttributes);
            var dialog = new AttributesSelectionDialog { PageIcon = _syncContext.TargetConnectionData.ConnectorIcon };

            if (CommonDialog.ShowDialog(dialog, viewModel) == true)
            {
                _rule.TargetAttributeName = viewModel.SelectedAttribute.Name;
                var attrSchema = SchemaRepresentationHelper.GetAttributeSchemaByName(viewModel.SelectedAttribute.Name, _syncContext.TargetSchemaAttributes);
                
                // A target that is single-valued, or whose schema cannot be found, is forced to
                // Replace. A multivalued target keeps its current operation.
                if ((attrSchema == null) || (attrSchema.IsSingleValued))
                {
                    _rule.AttributeOperation = QcAttributeOperation.Replace;
                }
                
                

                // This mirrors the source picker: the source is proposed from the chosen target
                // only when the source is still empty.
                if (string.IsNullOrEmpty(_rule.ValueRule.AsMergeValueRule.SourceAttributeName))
                {
                    var sourceAttrSchema = SchemaRepresentationHelper.
                        GetAttributeSchemaByAnotherSideAttributeSchema(viewModel.SelectedAttribute, _syncContext.SourceSchemaAttributes);
                    
                    if (sourceAttrSchema != null)
                    {
                        
                        _rule.ValueRule.AsMergeValueRule.SourceAttributeName = sourceAttrSchema.Name;
                        Notify("SourceAttributeRuleDisplayText");
                    }
                }

                Notify("CanShowMergeSettings");
                Notify("TargetAttributeNameDisplayText");
            }
        }

        public string SourceAttributeRuleDisplayText
        {
            get
            {
                // Text is built only when a name is set and the side's class resolves. Otherwise
                // it returns null, so the view shows nothing.
                if (!string.IsNullOrEmpty(_rule.ValueRule.AsMergeValueRule.SourceAttributeName) && _syncContext.SourceClassSchema != null)
                {
                    return SchemaRepresentationHelper.GetAttributeRepresentation(_rule.ValueRule.AsMergeValueRule.SourceAttributeName,
                        _syncContext.SourceSchemaAttributes[_rule.ValueRule.AsMergeValueRule.SourceAttributeName]);
                }

                return null;
            }
        }

        public string TargetAttributeNameDisplayText
        {
            get
            {
                if (!string.IsNullOrEmpty(_rule.TargetAttributeName) && _syncContext.TargetClassSchema != null)
                {
                    return SchemaRepresentationHelper.GetAttributeRepresentation(_rule.TargetAttributeName,
                        _syncContext.TargetSchemaAttributes[_rule.TargetAttributeName]);
                }

                return null;
            }
        }

        public ICommand ShowMergeSettingsCommand
        {
            get
            {
                if (_showMergeSettingsCommand == null)
                {
                    _showMergeSettingsCommand = new DelegateCommand<object>(p =>
                        {
                            ShowMergeSettings();
                        });
                }
                return _showMergeSettingsCommand;
            }
        }

        /// <summary>
        /// The options dialog receives the live merge rule and writes to it itself in Validate. The
        /// assignment after a true result sets the same value again.
        /// </summary>
        private void ShowMergeSettings()
        {
            var mergeValueRule = _rule.ValueRule.AsMergeValueRule;
            var viewModel = new TwoWaySyncOptionsDialogViewModel(mergeValueRule);
            var dialog = new TwoWaySyncOptionsDialog();

            if (CommonDialog.ShowDialog(dialog, viewModel) == true)
            {
                mergeValueRule.MethodToMerge = viewModel.AttrAction;
            }
        }

        /// <summary>
        /// The rule is accepted only when both the source and the target attribute names are
        /// non-empty. Otherwise a shared warning is shown.
        /// </summary>
        public override bool Validate()
        {
            var isSourceFilled = !string.IsNullOrEmpty(_rule.ValueRule.AsMergeValueRule.SourceAttributeName);
            var isTargetFilled = !string.IsNullOrEmpty(_rule.TargetAttributeName);
            var retVal = isSourceFilled && isTargetFilled;

            if (!retVal)
            {
                ConfigurationValidator.ShowUnfilledWarning();
            }

            return retVal;
        }
    }
}
