/*
 * Backs a dialog where the user builds one attribute generation rule from two halves: a source
 * part that says how the value is produced, and a target part that says where it is written. The
 * constructor adds one extension rule per adapter to the built-in source kinds. It then chooses a
 * sync context, swapped for reverse-sync rules, and seeds both selections from the given rule or
 * from a default. The commands open sub-dialogs that edit the selected cached part in place, then
 * raise change notifications for the display texts, tips and hyperlink flags, which are all
 * recomputed from the current selections. Validate checks that both halves are filled in, and Rule
 * assembles a fresh AttributeGenerationRule from the selections, the attribute operation and the
 * references options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.BasicControls;
using Torritix.QuickConnect.UI.BasicControls.ViewModels;
using Torritix.QuickConnect.UI.ConfigurationManagers;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels
{
    public class AttributeRuleDialogViewModel : ViewModelBase
    {
        #region members

        /// <summary>
        /// Source kinds offered by the dialog, one new rule per built-in kind. FillExtensionsRules
        /// appends one extension rule per adapter, and InitialSetSourcePart swaps the incoming rule
        /// into the slot of its kind. The sub-dialogs mutate the selected entry in place, so if
        /// SourceSelectedPart is set to another entry and later back, the earlier edits are still
        /// on the entry.
        /// </summary>
        private readonly List<ValueGenerationRule> _sourcePartsCache =
            new List<ValueGenerationRule>()
                {
                    ValueGenerationRuleFactory.CreateAttributeValueRule(),
                    ValueGenerationRuleFactory.CreateByRuleValueRule(),
                    ValueGenerationRuleFactory.CreateStringValueRule(),
                    ValueGenerationRuleFactory.CreateAttributeOfReferenceObjectValueRule(),
                    ValueGenerationRuleFactory.CreateAttributeOfParentObjectValueRule(),
                    ValueGenerationRuleFactory.CreateNullValueRule()
                };

        /// <summary>
        /// One target part per TargetPartType, each carrying the object rule its kind needs: none
        /// for direct sync, a referenced-object rule, or a parent-container rule. Every attribute
        /// name starts as null. InitialSetTargetPart replaces the entry for the incoming rule's
        /// kind, so only that entry can hold an existing attribute name.
        /// </summary>
        private readonly Dictionary<TargetPartType, AttributeGenerationRuleTargetPart> _targetPartsCache =
            new Dictionary<TargetPartType, AttributeGenerationRuleTargetPart>
                {
                    { 
                        TargetPartType.DirectSync, new AttributeGenerationRuleTargetPart(null, null)
                    },
                    { 
                        TargetPartType.ReferencedObject, 
                        new AttributeGenerationRuleTargetPart(ObjectRule.CreateReferencedObjectRule(), null)
                    },
                    { 
                        TargetPartType.ParentObject, 
                        new AttributeGenerationRuleTargetPart(ObjectRule.CreateParentContainerRule(), null)
                    }
                };

        /// <summary>
        /// After construction this refers to an entry of _sourcePartsCache, provided an entry of
        /// the incoming rule's kind was found. Most getters below dereference it without a null
        /// check.
        /// </summary>
        private ValueGenerationRule _sourceSelectedPart;
        /// <summary>
        /// Every schema and connection lookup in this class goes through this context. For
        /// reverse-sync rules it is a ReversedSyncDataContext, so "source" here means the original
        /// target side.
        /// </summary>
        public SyncDataContext _syncContext;
        private AttributeGenerationRuleTargetPart _targetSelectedPart;
        /// <summary>
        /// Comes from the incoming rule. Choosing a single-valued or unknown direct-sync target
        /// sets it to Replace, and the target options dialog can overwrite it.
        /// </summary>
        private QcAttributeOperation _attributeOperation;
        /// <summary>
        /// The instance owned by the incoming rule. It is never reassigned; dialogs write into it
        /// through CopyReferencesSyncOptions, and Rule copies out of it.
        /// </summary>
        private ReferencesSyncOptions _referencesSyncOptions;
        private bool _isBackSyncRule;
        /// <summary>
        /// The four command fields are created on first access of their properties and reused after
        /// that.
        /// </summary>
        private ICommand _setSourcePartCommand;
        private ICommand _setTargetPartCommand;
        private ICommand _showSourceOptionsCommand;
        private ICommand _showTargetOptionsCommand;

        /// <summary>
        /// Fixed in the constructor. When a rule is passed in, its own IsReverseSyncRule flag
        /// overrides the constructor argument.
        /// </summary>
        public bool IsReverseSyncRule
        {
            get
            {
                return _isBackSyncRule;
            }
        }

        /// <summary>
        /// returns all source parts that should be presented in the control
        /// </summary>
        public List<ValueGenerationRule> SourcePartsCache
        {
            get
            {
                // The same list instance used internally, so the view binds to the entries that
                // the dialogs edit and that InitialSetSourcePart replaced.
                return _sourcePartsCache;

            }
        }

        /// <summary>
        /// returns all target parts that should be presented in the control
        /// </summary>
        public Dictionary<TargetPartType, AttributeGenerationRuleTargetPart> TargetPartsCache
        {
            get
            {
                // The same dictionary instance used internally; its values are the parts that
                // TargetSelectedPart can point to.
                return _targetPartsCache;
            }
        }

        /// <summary>
        /// returns rule based on user choices
        /// </summary>
        public AttributeGenerationRule Rule
        {
            get
            {
                // Builds a new rule on every read, using the selected source part and the selected
                // target part's object rule and attribute name. The operation and reverse flag are
                // copied from fields, so later changes to those fields do not alter a rule
                // returned earlier.
                AttributeGenerationRule rule = new AttributeGenerationRule(
                    _sourceSelectedPart,
                    _targetSelectedPart.TargetObjectRule,
                    _targetSelectedPart.TargetAttributeName)
                {
                    AttributeOperation = _attributeOperation,
                    IsReverseSyncRule = _isBackSyncRule
                };
                
                // Copies the dialog's references options into the new rule's own options object
                // field by field, list items included. The new rule's ReferencesSyncOptions must
                // therefore already be non-null after construction.
                CopyReferencesSyncOptions(_referencesSyncOptions, rule.ReferencesSyncOptions);
                return rule;
            }
        }

        public SyncDataContext SyncContext
        {
            get
            {
                return _syncContext;
            }
        }

        public ValueGenerationRule SourceSelectedPart
        {
            get
            {
                return _sourceSelectedPart;
            }
            set
            {
                _sourceSelectedPart = value;
                // The display text depends on the selected part, so it is refreshed together with
                // it. Tips and hyperlink flags are refreshed only by the command handlers.
                Notify("SourceSelectedPart");
                Notify("SourceSelectedPartDisplayText");
            }
        }

        public AttributeGenerationRuleTargetPart TargetSelectedPart
        {
            get
            {
                return _targetSelectedPart;
            }
            set
            {
                _targetSelectedPart = value;
                // Like the source setter, this refreshes only the part and its display text.
                Notify("TargetSelectedPart");
                Notify("TargetSelectedPartDisplayText");
            }
        }

        public string TargetSelectedPartTip
        {
            get
            {
                // Tips exist only for the two indirect target kinds. Direct sync gets an empty
                // string.
                if (_targetSelectedPart.Type == TargetPartType.ReferencedObject)
                {
                    return "Displayed value has the following format:\n<Object’s reference attribute>.<Referenced object attribute>";
                }

                if (_targetSelectedPart.Type == TargetPartType.ParentObject)
                {
                    return "Displayed value has the following format: Parent.<Parent object attribute>";
                }
                return string.Empty;
            }
        }

        public string SourceSelectedPartTip
        {
            get
            {
                String retVal = string.Empty;
                // Any exception thrown while reading the nested rule objects is swallowed, and the
                // empty string is returned in its place.
                try
                {
                    // A tip is produced only for an attribute-value source whose source schema is
                    // loaded, whose attribute name is set and which carries an object rule. A
                    // plain attribute-value source with no object rule gets no tip.
                    if (_sourceSelectedPart.RuleType == ValueGenerationRuleType.AttributeValue
                        && _syncContext.SourceClassSchema != null
                        && !string.IsNullOrEmpty(_sourceSelectedPart.AsAttributeValueRule.SourceAttributeName)
                        && _sourceSelectedPart.AsAttributeValueRule.ObjectRule != null)
                    {
                        if (_sourceSelectedPart.AsAttributeValueRule.ObjectRule.RuleType == ObjectRuleType.ReferencedObject)
                        {
                            retVal = "Displayed value has the following format:\n<Object’s reference attribute>.<Referenced object attribute>";
                        }
                        else if (_sourceSelectedPart.AsAttributeValueRule.ObjectRule.RuleType == ObjectRuleType.ParentContainer)
                        {
                            retVal = "Displayed value has the following format: Parent.<Parent object attribute>";
                        }
                    }
                }
                catch
                {
                }

                return retVal;
            }
        }

        public string SourceSelectedPartDisplayText
        {
            get
            {
                // The schema-based branch needs an attribute-value source, a non-empty attribute
                // name and a loaded source schema. Every other case falls through to the rule's
                // own DisplayView.
                if (_sourceSelectedPart.RuleType == ValueGenerationRuleType.AttributeValue
                    && !string.IsNullOrEmpty(_sourceSelectedPart.AsAttributeValueRule.SourceAttributeName) && _syncContext.SourceClassSchema != null)
                {
                    if (_sourceSelectedPart.AsAttributeValueRule.ObjectRule != null)
                    {
                        // For a referenced-object source, the text joins the reference attribute
                        // and the referenced object's attribute. For example, reference attribute
                        // "manager" and attribute "mail" give "manager.mail".
                        if (_sourceSelectedPart.AsAttributeValueRule.ObjectRule.RuleType == ObjectRuleType.ReferencedObject)
                        {
                            if (!string.IsNullOrEmpty(_sourceSelectedPart.AsAttributeValueRule.SourceAttributeName))
                            {
                                return string.Format("{0}.{1}",
                                        _sourceSelectedPart.AsAttributeValueRule.ObjectRule.AsReferencedObjectRule.ReferenceAttribute,
                                        _sourceSelectedPart.AsAttributeValueRule.SourceAttributeName);
                            }
                            return null;
                        }

                        // For a parent-container source, the text prefixes the attribute with
                        // "Parent.". For example, "ou" gives "Parent.ou".
                        if (_sourceSelectedPart.AsAttributeValueRule.ObjectRule.RuleType == ObjectRuleType.ParentContainer)
                        {
                            if (!string.IsNullOrEmpty(_sourceSelectedPart.AsAttributeValueRule.SourceAttributeName))
                            {
                                return
                                    string.Format(
                                        "Parent.{0}",
                                        _sourceSelectedPart.AsAttributeValueRule.SourceAttributeName);
                            }
                            return null;
                        }

                    }

                    // With no object rule, the attribute is shown through the schema helper, using
                    // the schema definition indexed by name from the source attributes. The name
                    // has to exist in that collection for this indexer to succeed.
                    return SchemaRepresentationHelper.GetAttributeRepresentation(
                        _sourceSelectedPart.AsAttributeValueRule.SourceAttributeName,
                        _syncContext.SourceSchemaAttributes[_sourceSelectedPart.AsAttributeValueRule.SourceAttributeName]);
                }

                // Covers string, null, by-rule and extension sources, as well as attribute-value
                // sources that fail the checks above, such as one whose name is still empty.
                return _sourceSelectedPart.DisplayView;
            }
        }

        public string TargetSelectedPartDisplayText
        {
            get
            {
                // Mirrors SourceSelectedPartDisplayText for the target side, but switches on the
                // part's Type instead of inspecting the object rule.
                switch (_targetSelectedPart.Type)
                {
                    case TargetPartType.DirectSync:
                        {
                            // Direct sync uses the schema representation only when a name is set
                            // and the target schema is loaded. Otherwise it breaks out of the
                            // switch and reaches the empty string at the end.
                            if (!string.IsNullOrEmpty(_targetSelectedPart.TargetAttributeName)
                                && _syncContext.TargetClassSchema != null)
                            {
                                return SchemaRepresentationHelper.GetAttributeRepresentation(
                                    _targetSelectedPart.TargetAttributeName, _syncContext.TargetSchemaAttributes[_targetSelectedPart.TargetAttributeName]);
                            }
                        } break;
                    case TargetPartType.ReferencedObject:
                        {
                            if (!string.IsNullOrEmpty(_targetSelectedPart.TargetAttributeName))
                            {
                                // For example, target reference attribute "manager" and target
                                // attribute "phone" give "manager.phone".
                                return string.Format("{0}.{1}",
                                        _targetSelectedPart.TargetObjectRule.AsReferencedObjectRule.ReferenceAttribute,
                                        _targetSelectedPart.TargetAttributeName);
                            }
                            // The indirect kinds return null when no attribute is chosen, whereas
                            // direct sync returns an empty string in the same situation.
                            return null;
                        }
                    case TargetPartType.ParentObject:
                        {
                            if (!string.IsNullOrEmpty(_targetSelectedPart.TargetAttributeName))
                            {
                                return string.Format("Parent.{0}", _targetSelectedPart.TargetAttributeName);
                            }
                            return null;
                        }
                }

                return "";
            }
        }


        public bool AttributesHaveDifferentSyntaxes
        {
            get
            {
                bool retVal = false;

                // Only a direct copy from a source attribute to a target attribute is compared.
                // Constants, rules, extensions and every indirect target return false.
                if (_sourceSelectedPart.RuleType == ValueGenerationRuleType.AttributeValue
                    && _targetSelectedPart.Type == TargetPartType.DirectSync)
                {
                    string sourceAttr = _sourceSelectedPart.AsAttributeValueRule.SourceAttributeName;
                    string targetAttr = _targetSelectedPart.TargetAttributeName;

                    if (!string.IsNullOrEmpty(sourceAttr) && !string.IsNullOrEmpty(targetAttr))
                    {
                        // Both definitions are looked up by name in their side's schema
                        // attributes. They are dereferenced below without a null check, so both
                        // names are expected to exist in the schemas.
                        AttributeSchemaDefinition sourceAttrSchema =
                            SchemaRepresentationHelper.GetAttributeSchemaByName(sourceAttr,
                                                                                _syncContext.SourceSchemaAttributes);
                        AttributeSchemaDefinition targetAttrSchema =
                            SchemaRepresentationHelper.GetAttributeSchemaByName(targetAttr,
                                                                                _syncContext.TargetSchemaAttributes);

                        // The type comparison is skipped only when both attributes are object
                        // references. A reference on just one side is still compared by type.
                        if (!sourceAttrSchema.IsObjectReference || !targetAttrSchema.IsObjectReference)
                        {
                            // A Binary target is treated as accepting any source type. For
                            // example, a String source to an Integer target gives true, while a
                            // String source to a Binary target gives false.
                            if (sourceAttrSchema.Type != targetAttrSchema.Type && targetAttrSchema.Type != QcAttributeType.Binary)
                            {
                                retVal = true;
                            }
                        }
                    }
                }
                return retVal;
            }
        }

        public bool ShowSourceSettingHyperlink
        {
            get
            {
                // The source settings link appears for any attribute-value rule with a chosen
                // attribute, including referenced-object and parent-container sources, because
                // they share the AttributeValue rule type.
                if (_sourceSelectedPart.RuleType == ValueGenerationRuleType.AttributeValue
                    && !string.IsNullOrEmpty(_sourceSelectedPart.AsAttributeValueRule.SourceAttributeName))
                {
                    return true;
                }

                return false;
            }
        }

        public bool ShowTargetSettingHyperlink
        {
            get
            {
                // The target settings link needs a chosen target attribute. Reference rules always
                // show it; other rules show it only when the attribute is multi-valued.
                string targetAttribute = _targetSelectedPart.TargetAttributeName;
                if (!String.IsNullOrEmpty(targetAttribute))
                {
                    if (IsReferenceRule())
                        return true;

                    // Builds a full Rule only to read its target object rule. A referenced-object
                    // or parent target is looked up in the schema of that related object type, not
                    // in the schema of the mapped target type.
                    var targetObjType = GetTargetObjectType(Rule, _syncContext.TargetObjectType);
                    // GetAttributes is asked for the attributes of that object type. A null
                    // result, or a name missing from it, hides the link.
                    var targetSchema = _syncContext.TargetConnectionData.GetAttributes(targetObjType);
                    AttributeSchemaDefinition def = null;
                    if (targetSchema != null && targetSchema.TryGetValue(targetAttribute, out def))
                    {
                        return !def.IsSingleValued;
                    }
                }
                return false;
            }
        }

        #endregion

        #region commands

        public ICommand SetSourcePartCommand 
        {
            get
            {
                if (_setSourcePartCommand == null)
                {
                    // The delegate has no parameter list, so the int command parameter is accepted
                    // and ignored. The handler always works on the currently selected part.
                    _setSourcePartCommand = new DelegateCommand<int>(delegate { SetSelectedSourcePart(); });
                }
                return _setSourcePartCommand;
            }
        }

        public ICommand SetTargetPartCommand
        {
            get
            {
                if (_setTargetPartCommand == null)
                {
                    // As with the source command, the int parameter is discarded, and the handler
                    // dispatches on the selected target part's Type.
                    _setTargetPartCommand = new DelegateCommand<int>(delegate { SetSelectedTargetPart(); });
                }
                return _setTargetPartCommand;
            }
        }

        public ICommand ShowSourceSettingsCommand
        {
            get
            {
                if (_showSourceOptionsCommand == null)
                {
                    // The string parameter is ignored. ShowSourceRuleOptions decides for itself
                    // which options dialog, if any, to open.
                    _showSourceOptionsCommand = new DelegateCommand<string>(delegate { ShowSourceRuleOptions(); });
                }
                return _showSourceOptionsCommand;
            }
        }

        public ICommand ShowTargetSettingsCommand
        {
            get
            {
                if (_showTargetOptionsCommand == null)
                {
                    // The string parameter is ignored. ShowTargetRuleOptions opens a dialog only
                    // for reference rules or multi-valued direct-sync targets.
                    _showTargetOptionsCommand = new DelegateCommand<string>(delegate { ShowTargetRuleOptions(); });
                }
                return _showTargetOptionsCommand;
            }

        }

        #endregion

        #region constructor

        public AttributeRuleDialogViewModel(AttributeGenerationRule rule, SyncDataContext context, bool isBackSyncRule = false)
        {
            // Extension rules are added before any rule is matched, so an incoming extension rule
            // can find its slot in _sourcePartsCache.
            FillExtensionsRules();

            // A passed-in rule decides the direction. The argument only matters when a new rule is
            // being created.
            isBackSyncRule = rule != null ? rule.IsReverseSyncRule : isBackSyncRule;
            // For reverse-sync rules the context is wrapped with its sides swapped, so the rest of
            // the class can treat "source" and "target" uniformly. IsReferenceRule unwraps it
            // again.
            _isBackSyncRule = isBackSyncRule;
            // workaround for setting settings for back sync
            _syncContext = !isBackSyncRule ? context : new ReversedSyncDataContext(context);

            // Without an incoming rule, the default is the cache's attribute-value entry with no
            // object rule and no attribute name, written by direct sync to a target whose object
            // rule is the null rule from the DirectSync part.
            if (rule == null)
            {
                rule = new AttributeGenerationRule(
                    _sourcePartsCache.First(el => el.RuleType == ValueGenerationRuleType.AttributeValue),
                    _targetPartsCache[TargetPartType.DirectSync].TargetObjectRule,
                    null)
                           {
                               IsReverseSyncRule = isBackSyncRule
                           };
            }

            // The operation and references options are taken by reference from the rule, so the
            // dialogs later edit the very options instance that the incoming rule holds.
            _attributeOperation = rule.AttributeOperation;
            _referencesSyncOptions = rule.ReferencesSyncOptions;
            // force init by current value
            InitialSetSourcePart(rule.ValueRule);
            // Selection goes through the property setters so that change notifications are raised
            // during construction as well.
            InitialSetTargetPart(rule.TargetObjectRule, rule.TargetAttributeName);
        }

        #endregion

        /// <summary>
        /// Resolves the object type whose schema a source attribute belongs to. A referenced-object
        /// rule gives the referenced type, a parent-container rule gives the parent type, and no
        /// object rule or any other kind gives the default.
        /// </summary>
        public string GetSourceObjectType(AttributeValueRule rule, string defaultObjectType)
        {
            if (rule.ObjectRule == null)
            {
                return defaultObjectType;
            }
            if (rule.ObjectRule.RuleType == ObjectRuleType.ReferencedObject)
            {
                return rule.ObjectRule.AsReferencedObjectRule.ReferencedObjectType;
            }
            if (rule.ObjectRule.RuleType == ObjectRuleType.ParentContainer)
            {
                return rule.ObjectRule.AsParentContainerRule.ParentContainerType;
            }
            return defaultObjectType;
        }

        /// <summary>
        /// The same resolution as GetSourceObjectType, applied to a full rule's target object rule.
        /// </summary>
        public string GetTargetObjectType(AttributeGenerationRule rule, string defaultObjectType)
        {
            if (rule.TargetObjectRule == null)
            {
                return defaultObjectType;
            }
            if (rule.TargetObjectRule.RuleType == ObjectRuleType.ReferencedObject)
            {
                return rule.TargetObjectRule.AsReferencedObjectRule.ReferencedObjectType;
            }
            if (rule.TargetObjectRule.RuleType == ObjectRuleType.ParentContainer)
            {
                return rule.TargetObjectRule.AsParentContainerRule.ParentContainerType;
            }
            return defaultObjectType;
        }

        #region private methods

        /// <summary>
        /// Whether current rule is reference rule
        /// </summary>
        /// <returns>true if current rule is a reference rule, false otherwise</returns>
        private bool IsReferenceRule()
        {
            // Reference detection needs the unswapped schemas. In back sync the context is always
            // a ReversedSyncDataContext, because the constructor wraps it whenever _isBackSyncRule
            // is true, so this cast holds.
            SyncDataContext originalCtx = 
                _isBackSyncRule ? ((ReversedSyncDataContext)_syncContext).OriginalSyncDataContext : _syncContext;

            // Judges the rule currently assembled by Rule against the original source and target
            // attribute sets.
            return AttributeGenerationRuleUtils.IsReferenceRule(
                Rule,
                originalCtx.SourceConnectionData.GetAttributes(originalCtx.SourceObjectType),
                originalCtx.TargetConnectionData.GetAttributes(originalCtx.TargetObjectType));
        }

        private void FillExtensionsRules()
        {
            // Each adapter registered for value generation rules gets one extension rule holding
            // only the adapter's Id. Its configuration is filled in later, through
            // SetSelectedSourcePart.
            foreach (IExtensionAdapter adapter in LocalConfiguration.ExtensionsManager.GetExtensionAdapters(ExtensionTargets.ValueGenerationRule))
            {
                var extensionRule = ValueGenerationRuleFactory.CreateExtensionRule();
                extensionRule.AsExtensionRule.Extension = new ExtensionCommand {Id = adapter.Id};
                _sourcePartsCache.Add(extensionRule);
            }
        }

        private void SetSelectedSourcePart()
        {
            // Throws when no source part is selected, because GetSourcePartType rejects null.
            SourcePartType type = GetSourcePartType(_sourceSelectedPart);

            switch (type)
            {
                case SourcePartType.Extension:
                    // A new adapter is created for the stored extension command and loaded with
                    // its current settings before its UI is shown.
                    IExtensionAdapter extensionAdapter = LocalConfiguration.ExtensionsManager.CreateExtensionAdapter(_sourceSelectedPart.AsExtensionRule.Extension);
                    extensionAdapter.SetConfiguration(_sourceSelectedPart.AsExtensionRule.Extension);
                    // The stored configuration is replaced only when the extension UI reports
                    // acceptance. Otherwise the previous command stays.
                    if (ExtensionsHelper.ShowExtensionUI(extensionAdapter))
                    {
                        ExtensionCommand configuration = extensionAdapter.GetConfiguration();
                        _sourceSelectedPart.AsExtensionRule.Extension = configuration;
                    }
                    break;
                case SourcePartType.Rule: // Custom Rule
                    // The dialog edits a clone, so cancelling leaves the selected part untouched.
                    // On acceptance only the inner rule is copied back, and the cached entry keeps
                    // its identity.
                    AttributeRuleConfigurationDialog configurationDialog = new AttributeRuleConfigurationDialog();
                    AttributeRuleData data = new AttributeRuleData
                        {
                            ObjectSchema = _syncContext.SourceSchemaAttributes,
                            ConnectorIcon = _syncContext.SourceConnectionData.ConnectorIcon,
                            Rule = _sourceSelectedPart.Clone()
                        };
                    // Here and in every dialog below, only a true result from ShowDialog applies
                    // changes. A false or missing result leaves the part as it was.
                    if (CommonDialog.ShowDialog(configurationDialog, data) == true)
                    {
                        _sourceSelectedPart.InnerRule = data.Rule.InnerRule;
                    }
                    break;
                case SourcePartType.AttributeValue:
                {
                    // Lists the source schema attributes; the chosen attribute's name becomes the
                    // source attribute name.
                    AttributesSelectionDialogViewModel vm = new AttributesSelectionDialogViewModel(_syncContext.SourceSchemaAttributes);
                    AttributesSelectionDialog dialog = new AttributesSelectionDialog { PageIcon = _syncContext.SourceConnectionData.ConnectorIcon };
                    if (CommonDialog.ShowDialog(dialog, vm) == true)
                    {
                        _sourceSelectedPart.AsAttributeValueRule.SourceAttributeName = vm.SelectedAttribute.Name;
                        AttributeSchemaDefinition sourceAttrSchema =
                            SchemaRepresentationHelper.GetAttributeSchemaByName(vm.SelectedAttribute.Name,
                                                                                _syncContext.SourceSchemaAttributes);

                        // A single-valued attribute, or one not found in the schema, is forced to
                        // read only its first value, whatever was set earlier.
                        if (sourceAttrSchema == null || sourceAttrSchema.IsSingleValued)
                        {
                            _sourceSelectedPart.AsAttributeValueRule.UseMVAttributeValues = UseMVAttributeValues.FirstValue;
                        }

                        // if no target attribute selected, try ta select same attr name
                        if (_targetSelectedPart.Type == TargetPartType.DirectSync
                            && string.IsNullOrEmpty(_targetSelectedPart.TargetAttributeName))
                        {
                            // The matching target attribute is found through the source
                            // attribute's definition, not by a plain name lookup. Nothing changes
                            // if no match exists.
                            AttributeSchemaDefinition attrSchema =
                                SchemaRepresentationHelper.GetAttributeSchemaByAnotherSideAttributeSchema(
                                    vm.SelectedAttribute, _syncContext.TargetSchemaAttributes);
                            if (attrSchema != null)
                            {
                                _targetSelectedPart.TargetAttributeName = attrSchema.Name;
                                // The target side changed as a side effect, so its display text
                                // and tip are refreshed here. The trailing notifications only
                                // cover source properties and the shared flags.
                                Notify("TargetSelectedPartDisplayText");
                                Notify("TargetSelectedPartTip");
                            }
                        }
                    }
                } break;
                case SourcePartType.AttributeOfReferencedObject:
                {
                    // The dialog edits the referenced-object rule held by the selected part. On
                    // acceptance, the attribute name, the referenced type and the reference
                    // attribute are all written straight into that shared object.
                    ReferencedObjectRule refObjectRule = _sourceSelectedPart.AsAttributeValueRule.ObjectRule.AsReferencedObjectRule;
                    ReferencedObjectRuleDialogViewModel vm = new ReferencedObjectRuleDialogViewModel(
                        _syncContext.SourceConnectionData,
                        _syncContext.SourceSchemaAttributes,
                        refObjectRule,
                        _sourceSelectedPart.AsAttributeValueRule.SourceAttributeName);
                    ReferencedObjectRuleDialog dialog = new ReferencedObjectRuleDialog
                        {
                            ObjectAttributeDescription = "Source reference attribute:",
                            PageTitle = "Select a source",
                            Description = "Select a source reference attribute. Then, select a referenced object type and referenced object attribute."
                        };
                    if (CommonDialog.ShowDialog(dialog, vm) == true)
                    {
                        _sourceSelectedPart.AsAttributeValueRule.SourceAttributeName = vm.RefObjectAttribute;
                        refObjectRule.ReferencedObjectType = vm.RefObjectType;
                        refObjectRule.ReferenceAttribute = vm.RefAttribute;
                    }
                } break;
                case SourcePartType.AttributeOfParentObject:
                {
                    // Same pattern for a parent container: the parent object attribute and the
                    // parent type are written into the selected part's own parent-container rule.
                    ParentContainerRule parentObjectRule = _sourceSelectedPart.AsAttributeValueRule.ObjectRule.AsParentContainerRule;
                    ParentObjectRuleDialogViewModel vm = new ParentObjectRuleDialogViewModel(
                        _syncContext.SourceConnectionData,
                        parentObjectRule,
                        _sourceSelectedPart.AsAttributeValueRule.SourceAttributeName);
                    ParentObjectRuleDialog dialog = new ParentObjectRuleDialog
                        {
                            PageTitle = "Select a source object parent",
                            Description = "Select a parent object type. Then, select a parent object attribute."
                        };
                    if (CommonDialog.ShowDialog(dialog, vm) == true)
                    {
                        _sourceSelectedPart.AsAttributeValueRule.SourceAttributeName = vm.ParentObjectAttribute;
                        parentObjectRule.ParentContainerType = vm.ParentObjectType;
                    }
                } break;
                // String and null sources have nothing to configure through this command, but they
                // still get the notifications below.
                case SourcePartType.StringValue:
                case SourcePartType.NullValue:
                    break;
                // Any other part type, including SourcePartType.ParentObject, has no case here and
                // throws.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Raised whether or not a dialog was accepted, so the view always re-reads every
            // property that depends on the source part.
            Notify("SourceSelectedPartTip");
            Notify("SourceSelectedPart");
            Notify("SourceSelectedPartDisplayText");
            Notify("AttributesHaveDifferentSyntaxes");
            Notify("ShowSourceSettingHyperlink");
            Notify("ShowTargetSettingHyperlink");
        }

        private void SetSelectedTargetPart()
        {
            // Dispatches on the part's stored Type. The matching source-side handler had to derive
            // its kind from the rule instead.
            switch (_targetSelectedPart.Type)
            {
                case TargetPartType.DirectSync:
                {
                    AttributesSelectionDialogViewModel vm = new AttributesSelectionDialogViewModel(_syncContext.TargetSchemaAttributes);
                    var dialog = new AttributesSelectionDialog { PageIcon = _syncContext.TargetConnectionData.ConnectorIcon };
                    if (CommonDialog.ShowDialog(dialog, vm) == true)
                    {
                        // Stores the chosen name on the selected target part itself, which is the
                        // same object held in _targetPartsCache.
                        _targetSelectedPart.TargetAttributeName = vm.SelectedAttribute.Name;
                        AttributeSchemaDefinition targetAttrSchema =
                            SchemaRepresentationHelper.GetAttributeSchemaByName(vm.SelectedAttribute.Name,
                                                                                _syncContext.TargetSchemaAttributes);
                        // A single-valued target, or one not found in the schema, can only be
                        // replaced, so any earlier operation choice is overwritten with Replace.
                        if (targetAttrSchema == null || targetAttrSchema.IsSingleValued)
                        {
                            _attributeOperation = QcAttributeOperation.Replace;
                        }

                        // if no source attribute selected, try ta select same attr name
                        // also, exclude case if it's a ByRule rule type!
                        if (_sourceSelectedPart.RuleType == ValueGenerationRuleType.AttributeValue
                            && string.IsNullOrEmpty(_sourceSelectedPart.AsAttributeValueRule.SourceAttributeName))
                        {
                            // Mirror of the source-side auto-match: an empty attribute-value
                            // source is filled with the source attribute matching the chosen
                            // target. Only the source display text is refreshed.
                            AttributeSchemaDefinition attrSchema =
                                SchemaRepresentationHelper.GetAttributeSchemaByAnotherSideAttributeSchema(
                                    vm.SelectedAttribute, _syncContext.SourceSchemaAttributes);
                            if (attrSchema != null)
                            {
                                _sourceSelectedPart.AsAttributeValueRule.SourceAttributeName = attrSchema.Name;
                                Notify("SourceSelectedPartDisplayText");
                            }
                        }
                    }
                } break;
                case TargetPartType.ReferencedObject:
                {
                    // Edits the referenced-object rule owned by the target part. Validate later
                    // requires its referenced type and reference attribute to be non-empty.
                    ReferencedObjectRule refObjectRule = _targetSelectedPart.TargetObjectRule.AsReferencedObjectRule;
                    ReferencedObjectRuleDialogViewModel vm = new ReferencedObjectRuleDialogViewModel(
                        _syncContext.TargetConnectionData,
                        _syncContext.TargetSchemaAttributes,
                        refObjectRule,
                        _targetSelectedPart.TargetAttributeName);
                    ReferencedObjectRuleDialog dialog = new ReferencedObjectRuleDialog
                                                            {
                                                                ObjectAttributeDescription = "Target reference attribute:",
                                                                PageTitle = "Select a target",
                                                                Description = "Select a target reference attribute. Then, select a referenced object type and referenced object attribute."
                                                            };
                    if (CommonDialog.ShowDialog(dialog, vm) == true)
                    {
                        _targetSelectedPart.TargetAttributeName = vm.RefObjectAttribute;
                        refObjectRule.ReferencedObjectType = vm.RefObjectType;
                        refObjectRule.ReferenceAttribute = vm.RefAttribute;
                    }
                } break;
                case TargetPartType.ParentObject:
                {
                    // Edits the parent-container rule owned by the target part. On acceptance, the
                    // attribute and the parent type are written into it.
                    ParentContainerRule parentObjectRule = _targetSelectedPart.TargetObjectRule.AsParentContainerRule;
                    ParentObjectRuleDialogViewModel vm = new ParentObjectRuleDialogViewModel(
                        _syncContext.TargetConnectionData,
                        parentObjectRule,
                        _targetSelectedPart.TargetAttributeName);
                    ParentObjectRuleDialog dialog = new ParentObjectRuleDialog
                                                        {
                                                            PageTitle = "Select a target object parent",
                                                            Description = "Select a parent object type. Then, select a parent object attribute."
                                                        };
                    if (CommonDialog.ShowDialog(dialog, vm) == true)
                    {
                        _targetSelectedPart.TargetAttributeName = vm.ParentObjectAttribute;
                        parentObjectRule.ParentContainerType = vm.ParentObjectType;
                    }
                } break;
                // Only the three TargetPartType values have cases; any other value throws.
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // As on the source side, these are raised regardless of the dialog result.
            Notify("TargetSelectedPartDisplayText");
            Notify("AttributesHaveDifferentSyntaxes");
            Notify("ShowSourceSettingHyperlink");
            Notify("ShowTargetSettingHyperlink");
        }

        private void InitialSetSourcePart(ValueGenerationRule rule)
        {
            // Finds the cache slot whose kind matches the incoming rule. With no match, no source
            // part is selected and _sourceSelectedPart stays null.
            int index = ExtensionsHelper.FindIndexByRuleType(_sourcePartsCache, rule);
            if (index >= 0)
            {
                // The incoming rule replaces the default entry, so the list and the selection
                // share one object and the incoming rule's settings are kept.
                _sourcePartsCache[index] = rule;
                SourceSelectedPart = rule;
            }
        }

        private void InitialSetTargetPart(ObjectRule rule, string targetAttr)
        {
            // Wraps the incoming object rule and attribute name in a new part. That part replaces
            // the cache entry under its own Type, so the entry and the selection are the same
            // object.
            AttributeGenerationRuleTargetPart part = new AttributeGenerationRuleTargetPart(rule, targetAttr);
            _targetPartsCache[part.Type] = part;
            TargetSelectedPart = part;

        }

        /// <summary>
        /// Maps a rule to the dialog's source kind. Attribute-value rules are split further by
        /// their object rule: none gives AttributeValue, a parent container gives
        /// AttributeOfParentObject, and a referenced object gives AttributeOfReferencedObject.
        /// </summary>
        private static SourcePartType GetSourcePartType(ValueGenerationRule rule)
        {
            if (rule == null)
            {
                throw new ArgumentNullException("rule");
            }
            switch (rule.RuleType)
            {
                case ValueGenerationRuleType.NullValue:
                    return SourcePartType.NullValue;
                case ValueGenerationRuleType.ParentObject:
                    return SourcePartType.ParentObject;
                case ValueGenerationRuleType.Rule:
                    return SourcePartType.Rule;
                case ValueGenerationRuleType.StringValue:
                    return SourcePartType.StringValue;
                case ValueGenerationRuleType.Extension:
                    return SourcePartType.Extension;
                case ValueGenerationRuleType.AttributeValue:
                    {
                        AttributeValueRule attrRule = rule.AsAttributeValueRule;
                        // An AttributeValue rule type whose attribute-value view is null is
                        // treated as inconsistent and rejected.
                        if (attrRule == null)
                        {
                            throw new Exception("Invalid value generation rule type");
                        }
                        if (attrRule.ObjectRule != null)
                        {
                            switch (attrRule.ObjectRule.RuleType)
                            {
                                case ObjectRuleType.ParentContainer:
                                    return SourcePartType.AttributeOfParentObject;
                                case ObjectRuleType.ReferencedObject:
                                    return SourcePartType.AttributeOfReferencedObject;
                            }
                            // An object rule of any other kind leaves the switch here and ends in
                            // the ArgumentException below.
                            break;
                        }
                        return SourcePartType.AttributeValue;

                    }
            }
            throw new ArgumentException("Unknown rule type");
        }

        #endregion

        #region validation

        /// <summary>
        /// Both halves are checked independently, and a single warning is shown if either is
        /// incomplete. The dialog is expected to stay open when this returns false.
        /// </summary>
        public override bool Validate()
        {
            bool result = false;
            bool targetEmpty = false;

            // Throws when no source part is selected, since GetSourcePartType rejects null.
            SourcePartType sourcePart = GetSourcePartType(_sourceSelectedPart);

            switch (sourcePart)
            {
                case SourcePartType.AttributeValue:
                    {
                        // A plain attribute source is complete once an attribute name is chosen.
                        result = !string.IsNullOrEmpty(_sourceSelectedPart.AsAttributeValueRule.SourceAttributeName);
                    } break;
                case SourcePartType.AttributeOfReferencedObject:
                    {
                        // A referenced-object source needs all three values set by its sub-dialog:
                        // the attribute, the referenced type and the reference attribute.
                        result = !string.IsNullOrEmpty(_sourceSelectedPart.AsAttributeValueRule.SourceAttributeName) &&
                                    !string.IsNullOrEmpty(_sourceSelectedPart.AsAttributeValueRule.ObjectRule.AsReferencedObjectRule.ReferencedObjectType) &&
                                    !string.IsNullOrEmpty(_sourceSelectedPart.AsAttributeValueRule.ObjectRule.AsReferencedObjectRule.ReferenceAttribute);
                    } break;
                case SourcePartType.AttributeOfParentObject:
                    {
                        result = !string.IsNullOrEmpty(_sourceSelectedPart.AsAttributeValueRule.SourceAttributeName) &&
                                    !string.IsNullOrEmpty(_sourceSelectedPart.AsAttributeValueRule.ObjectRule.AsParentContainerRule.ParentContainerType) &&
                                    !string.IsNullOrEmpty(_sourceSelectedPart.AsAttributeValueRule.ObjectRule.AsParentContainerRule.ParentContainerType);
                    } break;
                case SourcePartType.Rule:
                    {
                        // A by-rule source needs at least one entry. For example, a rule whose
                        // RuleEntries list is empty fails validation.
                        result = _sourceSelectedPart.AsByRuleValueRule.RuleEntries.Count != 0;
                    } break;
                case SourcePartType.Extension:
                    {
                        // Extension and null sources always pass. SourcePartType.ParentObject has
                        // no case, so result stays false for it.
                        result = true;
                    } break;
                case SourcePartType.StringValue:
                    {
                        // An empty constant string is rejected, so a null source must be used to
                        // write nothing.
                        result = !string.IsNullOrEmpty(_sourceSelectedPart.AsStringValueRule.Value);
                    } break;
                case SourcePartType.NullValue:
                    {
                        result = true;
                    } break;
            }
            
            // check target
            switch (_targetSelectedPart.Type)
            {
                case TargetPartType.DirectSync:
                    {
                        // targetEmpty ends up true only when the target is filled in. For example,
                        // a direct-sync target with no attribute name leaves it false.
                        targetEmpty = !string.IsNullOrEmpty(_targetSelectedPart.TargetAttributeName);
                    } break;
                case TargetPartType.ReferencedObject:
                    {
                        targetEmpty = !string.IsNullOrEmpty(_targetSelectedPart.TargetAttributeName) &&
                            !string.IsNullOrEmpty(_targetSelectedPart.TargetObjectRule.AsReferencedObjectRule.ReferencedObjectType) &&
                            !string.IsNullOrEmpty(_targetSelectedPart.TargetObjectRule.AsReferencedObjectRule.ReferenceAttribute);

                    } break;
                case TargetPartType.ParentObject:
                    {
                        targetEmpty = !string.IsNullOrEmpty(_targetSelectedPart.TargetAttributeName) &&
                            !string.IsNullOrEmpty(_targetSelectedPart.TargetObjectRule.AsParentContainerRule.ParentContainerType) &&
                            !string.IsNullOrEmpty(_targetSelectedPart.TargetObjectRule.AsParentContainerRule.ParentContainerType);
                    } break;
            }
            
            // For example, an attribute source "cn" with an empty direct-sync target gives result
            // true and targetEmpty false, so the warning is shown and the method returns false.
            var finalResult = result && targetEmpty;
            if (!finalResult)
            {
                ConfigurationValidator.ShowUnfilledWarning();
            }
            return finalResult;
        }

        #endregion

        #region option dialogs

        /// <summary>
        /// Reference rules get the references options dialog. Other rules get the value-formatting
        /// dialog, and only when the source attribute is found in the source schema.
        /// </summary>
        private void ShowSourceRuleOptions()
        {
            if (IsReferenceRule())
            {
                // The dialog receives a freshly built Rule whose references options are a copy, so
                // cancelling cannot change _referencesSyncOptions.
                ReferenceValueConfigurationSourceDialog dialog = new ReferenceValueConfigurationSourceDialog
                                                                     {
                                                                         AttributeRule = Rule,
                                                                         PageTitle = _isBackSyncRule ? "Advanced (Target Item)" : "Advanced (Source Item)",
                                                                         PageIcon = _syncContext.SourceConnectionData.ConnectorIcon
                                                                     };

                if (CommonDialog.ShowDialog(dialog, _syncContext) == true)
                {
                    // On acceptance the edited options are copied into the instance owned by the
                    // incoming rule, keeping that instance's own lists.
                    CopyReferencesSyncOptions(dialog.AttributeRule.ReferencesSyncOptions, _referencesSyncOptions);
                }
            }
            else
            {
                bool isSourceMVAttribute = false;
                bool sourceAttrFound = false;
                // Attribute-value sources include referenced-object and parent-container sources,
                // but their attribute names are looked up in the main source schema here.
                if (_sourceSelectedPart.RuleType == ValueGenerationRuleType.AttributeValue)
                {
                    AttributeSchemaDefinition attrDef =
                        SchemaRepresentationHelper.GetAttributeSchemaByName(
                            _sourceSelectedPart.AsAttributeValueRule.SourceAttributeName,
                            _syncContext.SourceSchemaAttributes);

                    if (attrDef != null)
                    {
                        sourceAttrFound = true;
                        isSourceMVAttribute = !attrDef.IsSingleValued;
                    }
                }

                // Constants, rules, extensions and unknown attributes get no formatting dialog.
                if (sourceAttrFound)
                {
                    // The dialog edits a clone of the source rule, and it receives the current
                    // operation and whether the attribute is multi-valued.
                    AttributeValueOptionsSourceDialog dialog = new AttributeValueOptionsSourceDialog
                                                                   {
                                                                       PageIcon = _syncContext.SourceConnectionData.ConnectorIcon,
                                                                       PageTitle = _isBackSyncRule ? "Advanced (Target Item)" : "Advanced (Source Item)",
                                                                       Rule = _sourceSelectedPart.Clone().AsAttributeValueRule,
                                                                       IsSourceMultiValueAttribute = isSourceMVAttribute,
                                                                       OperationType = _attributeOperation
                                                                   };

                    // The dialog's OperationType is not read back here. Only the target options
                    // dialog changes _attributeOperation.
                    if (CommonDialog.ShowDialog(dialog, _syncContext) == true)
                    {
                        if (sourceAttrFound)
                        {
                            // Exactly nine formatting settings are copied from the clone into the
                            // cached part. Its attribute name and object rule are left as they
                            // were.
                            _sourceSelectedPart.AsAttributeValueRule.ChangeCapitalization = dialog.Rule.ChangeCapitalization;
                            _sourceSelectedPart.AsAttributeValueRule.ChangeCapitalizationTo = dialog.Rule.ChangeCapitalizationTo;
                            _sourceSelectedPart.AsAttributeValueRule.CutAttributeValue = dialog.Rule.CutAttributeValue;
                            _sourceSelectedPart.AsAttributeValueRule.FromPosition = dialog.Rule.FromPosition;
                            _sourceSelectedPart.AsAttributeValueRule.PaddingChar = dialog.Rule.PaddingChar;
                            _sourceSelectedPart.AsAttributeValueRule.PadRight = dialog.Rule.PadRight;
                            _sourceSelectedPart.AsAttributeValueRule.ToPosition = dialog.Rule.ToPosition;
                            _sourceSelectedPart.AsAttributeValueRule.TrimAttributeValue = dialog.Rule.TrimAttributeValue;
                            _sourceSelectedPart.AsAttributeValueRule.UseMVAttributeValues = dialog.Rule.UseMVAttributeValues;
                        }
                    }
                }
            }
        }

        private void ShowTargetRuleOptions()
        {
            // For reference rules, the target side uses the same copy-in and copy-out of
            // references options as the source side.
            if (IsReferenceRule())
            {
                ReferenceValueConfigurationTargetDialog dialog = new ReferenceValueConfigurationTargetDialog
                                                                     {
                                                                         AttributeRule = Rule,
                                                                         PageTitle = _isBackSyncRule ? "Advanced (Source Item)" : "Advanced (Target Item)",
                                                                         PageIcon = _syncContext.TargetConnectionData.ConnectorIcon
                                                                     };
                if (CommonDialog.ShowDialog(dialog, _syncContext) == true)
                {
                    CopyReferencesSyncOptions(dialog.AttributeRule.ReferencesSyncOptions, _referencesSyncOptions);
                }
                // Reference rules stop here, so the attribute operation is never edited for them.
                return;
            }

            bool isTargetMVAttribute = false;
            // Only a direct-sync target is checked. Referenced-object and parent targets never
            // open the operation dialog.
            if (_targetSelectedPart.Type == TargetPartType.DirectSync)
            {
                AttributeSchemaDefinition attrDef =
                    SchemaRepresentationHelper.GetAttributeSchemaByName(_targetSelectedPart.TargetAttributeName,
                                                                        _syncContext.TargetSchemaAttributes);
                if (attrDef != null)
                {
                    // A target attribute missing from the schema counts as single-valued.
                    isTargetMVAttribute = !attrDef.IsSingleValued;
                }
            }

            // Only multi-valued targets have an operation to choose. Single-valued ones are fixed
            // at Replace when the attribute is picked.
            if (isTargetMVAttribute)
            {
                AttributeValueOptionsTargetDialog dialog = new AttributeValueOptionsTargetDialog
                                                               {
                                                                   PageTitle = _isBackSyncRule ? "Advanced (Source Item)" : "Advanced (Target Item)",
                                                                   PageIcon = _syncContext.TargetConnectionData.ConnectorIcon,
                                                                   IsTargetMultiValueAttribute = isTargetMVAttribute,
                                                                   OperationType = _attributeOperation
                                                               };
                if (CommonDialog.ShowDialog(dialog, _syncContext) == true)
                {
                    // The chosen operation is stored in the field and flows into every later Rule.
                    _attributeOperation = dialog.OperationType;
                }

            }

        }

        #endregion

        /// <summary>
        /// Copies field by field rather than assigning the object, so the target keeps its own list
        /// instances and anything already holding them sees the new contents.
        /// </summary>
        private void CopyReferencesSyncOptions(ReferencesSyncOptions source, ReferencesSyncOptions target)
        {
            target.IgnoredSourceTypesEnabled = source.IgnoredSourceTypesEnabled;
            target.InvertIgnoredSourceTypes = source.InvertIgnoredSourceTypes;

            target.IgnoredTargetTypesEnabled = source.IgnoredTargetTypesEnabled;
            target.InvertIgnoredTargetTypes = source.InvertIgnoredTargetTypes;

            target.NotMappedAction = source.NotMappedAction;

            // Each list is cleared and refilled, so the target ends with exactly the source's
            // items in the same order, duplicates included.
            target.IgnoredSourceTypes.Clear();
            foreach (string item in source.IgnoredSourceTypes)
            {
                target.IgnoredSourceTypes.Add(item);
            }

            target.IgnoredTargetTypes.Clear();
            foreach (string item in source.IgnoredTargetTypes)
            {
                target.IgnoredTargetTypes.Add(item);
            }
        }

        /// <summary>
        /// A context with source and target swapped, used for reverse-sync rules so that code
        /// written for the forward direction reads the correct sides.
        /// </summary>
        public class ReversedSyncDataContext : SyncDataContext
        {
            /// <summary>
            /// Swaps the connections, class schemas and object types, and keeps the original
            /// context for code that needs the unswapped sides.
            /// </summary>
            public ReversedSyncDataContext(SyncDataContext originalSyncDataContext)
            {
                OriginalSyncDataContext = originalSyncDataContext;
                SourceConnectionData = originalSyncDataContext.TargetConnectionData;
                SourceClassSchema = originalSyncDataContext.TargetClassSchema;
                TargetConnectionData = originalSyncDataContext.SourceConnectionData;
                TargetClassSchema = originalSyncDataContext.SourceClassSchema;
                SourceObjectType = originalSyncDataContext.TargetObjectType;
                TargetObjectType = originalSyncDataContext.SourceObjectType;
            }

            /// <summary>
            /// The object types are overridden with protected setters so that the constructor can
            /// assign the swapped values.
            /// </summary>
            public override string SourceObjectType { get; protected set; }

            public override string TargetObjectType { get; protected set; }

            /// <summary>
            /// Read by IsReferenceRule, which needs the forward-direction schemas.
            /// </summary>
            public SyncDataContext OriginalSyncDataContext { get; private set; }
        }
    }
}
