/*
 * Manages the ordered list of attribute generation rules for a sync step: adding, editing,
 * removing, reordering, copying, pasting, exporting and importing rules. Each rule belongs to one
 * of three kinds, forward (0), reverse (1) or two-way merge (2); the kind picks the dialog used to
 * edit it. Dialogs always work on a clone, and the result is added to or replaced in
 * RuleCollection only on confirmation. Pasting is split in two steps: CanPaste parses the
 * clipboard and caches the rules, and a later paste inserts that cache. The current data context
 * is kept in _data and passed to every dialog view model.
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
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using NLog;

// ReSharper disable CheckNamespace

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
    /// <summary>
    /// Interaction logic for AttributeRulesControl
    /// </summary>
    public partial class AttributeRulesControl
    {
        /// <summary>
        /// The bound collection is edited in place by every command; the control never creates it.
        /// </summary>
        public static readonly DependencyProperty RuleCollectionProperty = DependencyProperty.Register(
            "RuleCollection", typeof(AttributeGenerationRuleCollection), typeof(AttributeRulesControl),
            new PropertyMetadata(null));

        private Logger _log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Updated on each DataContextChanged and null when the context is not a SyncDataContext.
        /// </summary>
        private SyncDataContext _data;

        /// <summary>
        /// Collection of attribute generation rules
        /// </summary>
        public AttributeGenerationRuleCollection RuleCollection
        {
            get { return (AttributeGenerationRuleCollection)GetValue(RuleCollectionProperty); }
            set { SetValue(RuleCollectionProperty, value); }
        }

        /// <summary>
        /// True only for a WorkflowStepData whose step sync settings type is Update; notified again
        /// each time the data context changes.
        /// </summary>
        public bool IsTwoWaySyncEnabled
        {
            get
            {
                return ((_data != null) && (_data is WorkflowStepData) &&
                    (((WorkflowStepData)_data).Step.StepSyncSettings.Type == SyncSettingsType.Update));            
            }
        }

        /// <summary>
        /// Filled by CanPaste from the clipboard and read by PasteRulesFromCache, so the paste menu
        /// or combo state must be evaluated before pasting.
        /// </summary>
        private List<AttributeGenerationRule> _cachedRulesToInsert;

        private ICommand _addRuleCommand;

        /// <summary>
        /// Command for AddRuleDialog open
        /// </summary>
        public ICommand AddRuleCommand
        {
            get
            {
                if (_addRuleCommand == null)
                    _addRuleCommand = new DelegateCommand<int>(
                        i =>
                            {
                                // A null rule puts AddEditRule in add mode; i gives the kind: 0
                                // forward, 1 reverse, 2 two-way.
                                AddEditRule(null, i);
                            });

                return _addRuleCommand;
            }
        }

        private ICommand _addEditRuleCommand;
        
        /// <summary>
        /// Command for EditRuleDialog open
        /// </summary>
        public ICommand EditRuleCommand
        {
            get
            {
                if (_addEditRuleCommand == null)
                    _addEditRuleCommand = new DelegateCommand<AttributeGenerationRule>(
                        r =>
                        {
                            // The kind is derived from the rule itself; AddEditRule recomputes it
                            // anyway for an existing rule.
                            AddEditRule(r, GetRuleIndex(r));
                        }, CanExecuteWorkWithSelectedRules);

                return _addEditRuleCommand;
            }
        }

        private ICommand _removeRuleCommand;

        /// <summary>
        /// Command for Remove Rule
        /// </summary>
        public ICommand RemoveRuleCommand
        {
            get
            {
                if (_removeRuleCommand == null)
                    _removeRuleCommand =
                        new DelegateCommand<object>(o =>
                                                {
                                                    RemoveRule();
                                                }, CanExecuteWorkWithSelectedRules);

                return _removeRuleCommand;
            }
        }

        private ICommand _moveRuleCommand;

        /// <summary>
        /// Command for Move Rule
        /// </summary>
        public ICommand MoveRuleCommand
        {
            get
            {
                if (_moveRuleCommand == null)
                    _moveRuleCommand =
                        new DelegateCommand<object>(MoveRule, CanExecuteMoveRule);

                return _moveRuleCommand;
            }
        }


        private ICommand _otherCommandsCommand;

        public ICommand OtherCommandsCommand
        {
            get
            {
                // The int parameter is the index of the chosen item in the "other" combo and is
                // dispatched in OtherExecuted.
                if (_otherCommandsCommand == null)
                    _otherCommandsCommand = new DelegateCommand<int>(OtherExecuted);

                return _otherCommandsCommand;
            }
        }


        /// <summary>
        /// Constructor
        /// </summary>
        public AttributeRulesControl()
        {
            InitializeComponent();
             // The view model dialogs receive _data, so it must follow every context change; the
             // two-way flag depends on it too.
             this.DataContextChanged += (sender, e) =>
                 {
                     _data = DataContext as SyncDataContext;
                     Notify("IsTwoWaySyncEnabled");
                 };
        }

        /// <summary>
        /// Add Edit rule dialog
        /// </summary>
        /// <param name="rule">rule to edit, null to add a new rule</param>
        private void AddEditRule(AttributeGenerationRule rule, int index)
        {
            var addMode = rule == null;
            if (!addMode)
            {
                // When editing, the rule's own kind overrides the passed index, so an edit always
                // opens the matching dialog.
                index = GetRuleIndex(rule);
            }
            // Indexes 0 and 1 share the directional dialog; any index outside 0 to 2 throws
            // ArgumentOutOfRangeException.
            switch (index)
            {
                case 0:
                case 1:

                    var isReverse = index == 1;

                    // The dialog gets a copy, so cancelling never touches the rule already in the
                    // collection.
                    var clone = rule == null
                                    ? null
                                    : rule.Clone();

                    var page = new AttributeRuleDialog
                    {
                        PageTitle = isReverse
                                        ? "Reverse Sync Rule"
                                        : "Forward Sync Rule",
                        Description = isReverse
                                        ? "Configure a rule to synchronize data from target to source."
                                        : "Configure a rule to synchronize data from source to target."
                    };

                    var vm = new ViewModels.AttributeRuleDialogViewModel(clone, _data, isReverse);

                    if (CommonDialog.ShowDialog(page, vm) == true)
                    {
                        if (addMode)
                        {
                            // A new rule is appended at the end and selected, whatever was
                            // selected before.
                            RuleCollection.Add(vm.Rule);
                            listRules.SelectedIndex = listRules.Items.Count - 1;
                        }
                        else
                        {
                            // The edited rule is replaced at its original position, keeping the
                            // list order.
                            int ruleIndex = RuleCollection.IndexOf(rule);
                            RuleCollection[ruleIndex] = vm.Rule;
                            listRules.SelectedIndex = ruleIndex;
                        }
                    }

                    break;
                case 2:
                    
                    // Same clone, add and replace flow as the directional branch, using the
                    // two-way merge dialog and view model.
                    var clone2 = rule == null?null: rule.Clone();
                    var page2 = new TwoWaySyncRuleDialog();
                    var vm2 = new ViewModels.TwoWaySyncRuleDialogViewModel(clone2, _data);
                    if (CommonDialog.ShowDialog(page2, vm2) == true)
                    {
                        if (addMode)
                        {
                            RuleCollection.Add(vm2.Rule);
                            listRules.SelectedIndex = listRules.Items.Count - 1;
                        }
                        else
                        {
                            int ruleIndex = RuleCollection.IndexOf(rule);
                            RuleCollection[ruleIndex] = vm2.Rule;
                            listRules.SelectedIndex = ruleIndex;
                        }
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException("index");

            }

            ListBoxHelper.UpdateFocus(listRules);
        }

        /// <summary>
        /// A merge value rule counts as two-way even when the rule is also marked reverse, because
        /// that check comes first.
        /// </summary>
        private int GetRuleIndex(AttributeGenerationRule r)
        {
            if ((r.ValueRule != null) && (r.ValueRule.RuleType == ValueGenerationRuleType.MergeRule))
            {
                return 2;
            }
            if (r.IsReverseSyncRule)
            {
                return 1;
            }
            return 0;
        }

        private void OtherExecuted(int cmdIndex)
        {
            // Nothing runs unless the combo has a selected ComboBoxItem; focus is refreshed in
            // either case.
            var item = comboOther.SelectedItem as ComboBoxItem;

            if (item != null)
            {
                switch (cmdIndex)
                {
                    case 0: CopyRules();
                        break;
                    case 1: PasteRulesExecuted();
                        break;
                    case 2: ExportRulesExecuted();
                        break;
                    case 3: ImportRulesExecuted();
                        break;
                }
            }
            ListBoxHelper.UpdateFocus(listRules);
        }


        /// <summary>
        /// Re-evaluated whenever the split button asks, so paste reflects the clipboard's current
        /// contents and copy/export reflect the selection.
        /// </summary>
        private void SplitButton2_CommandsCanExecute(object sender, EventArgs e)
        {
            SetPasteCanExecute();
            SetCopyExportCanExecute();
        }

        private void SetPasteCanExecute()
        {
            comboItemPaste.IsEnabled = CanPaste();
        }

        private void SetCopyExportCanExecute()
        {
            // Copy and export need at least one selected rule.
            comboItemCopy.IsEnabled = comboItemExport.IsEnabled = listRules.SelectedItems.Count > 0;
        }

        private void PasteRulesExecuted()
        {
            PasteRulesFromCache();
        }

        private void ExportRulesExecuted()
        {
            var rules = new List<AttributeGenerationRule>();
            foreach (AttributeGenerationRule rule in listRules.SelectedItems)
            {
                rules.Add(rule);
            }
            AttributeRulesManager.ExportRules(rules);
        }

        private void ImportRulesExecuted()
        {
            // ImportRules fills fileName by reference; an empty name after the call stops the
            // import and shows no message.
            string fileName = "";
            var rules = AttributeRulesManager.ImportRules(ref fileName);
            if (!string.IsNullOrEmpty(fileName))
            {
                if (rules.Count > 0)
                {
                    // Example: a file with 5 rules, 2 of which already exist, inserts 3 and
                    // reports "3 from 5".
                    int copiedRulesCount = PasteRules(rules);
                    if (copiedRulesCount > 0)
                    {
                        QCMessageBox.Show(string.Format("{0} from {1} rules were succesfully imported from file '{2}'.", copiedRulesCount, rules.Count, fileName), "Import attribute rules from XML", InformationWindowType.Information);
                        
                    }
                    else
                    {
                        QCMessageBox.Show(string.Format("All rules importing from file '{0}' are already in the list.", fileName), "Import attribute rules from XML", InformationWindowType.Information);
                        
                    }
                    
                }

            }
        }

        private void CopyRules()
        {
            CopySelectedRulesToClipboard();
            ListBoxHelper.UpdateFocus(listRules);
        }

        private void RemoveRule()
        {
            // Removal of the list's selected items from RuleCollection is left to ListBoxHelper.
            ListBoxHelper.RemoveSelectedItems(listRules, RuleCollection);
        }

        private bool CanExecuteMoveRule(object shift)
        {
            if (shift == null)
                return false;

            // Only the exact string "-1" means moving up; any other non-null value is treated as
            // moving down.
            var shiftBack = shift.Equals("-1");

            if (listRules.SelectedIndex != -1)
            {
                if (!shiftBack)
                    return listRules.SelectedIndex < listRules.Items.Count - 1;
                else
                    return listRules.SelectedIndex > 0;
            }

            return false;
        }

        private void MoveRule(object shiftStr)
        {
            // With the selected rule at index 3 and shift "-1", the rule moves to index 2.
            int shift = int.Parse(shiftStr as string);
            int index = listRules.SelectedIndex;
            RuleCollection.MoveRule(index, index + shift);
            ListBoxHelper.UpdateFocus(listRules);
        }
        
        private void menuCopy_Click(object sender, RoutedEventArgs e)
        {
            CopySelectedRulesToClipboard();
        }

        /// <summary>
        /// The selected rules are serialized into one Unicode text block, the same format CanPaste
        /// reads back.
        /// </summary>
        private void CopySelectedRulesToClipboard()
        {
            var rules = new List<AttributeGenerationRule>();
            foreach (AttributeGenerationRule rule in listRules.SelectedItems)
            {
                rules.Add(rule);
            }
            string outRuleStr = AttributeRulesManager.SerializeRules(rules);
            Clipboard.SetText(outRuleStr, TextDataFormat.UnicodeText);
        }

        private void menuPaste_Click(object sender, RoutedEventArgs e)
        {
            PasteRulesFromCache();
        }

        private void PasteRulesFromCache()
        {
            if (_cachedRulesToInsert != null)
            {
                PasteRules(_cachedRulesToInsert);
                // The cache is cleared after use, so a second paste needs another CanPaste check
                // to refill it.
                _cachedRulesToInsert = null;
            }
        }

        /// <summary>
        /// Returns how many rules were inserted, which the import message reports.
        /// </summary>
        private int PasteRules(IList<AttributeGenerationRule> rules)
        {
            // Inserts just after the selected rule; with no selection SelectedIndex is -1, so
            // rules go to the top.
            var index = listRules.SelectedIndex + 1;
            int count = 0;
            List<AttributeGenerationRule> items = new List<AttributeGenerationRule>();
            foreach (AttributeGenerationRule rule in rules)
            {
                bool ok = true;
                // A rule whose XML representation equals that of any rule already in the
                // collection is skipped.
                foreach (AttributeGenerationRule r in RuleCollection)
                {
                    if (r.XmlRepresentation.Equals(rule.XmlRepresentation))
                    {
                        ok = false;
                        break;
                    }
                }
                if (ok)
                {
                    items.Add(rule);
                }

            }

            if (items.Count > 0)
            {
                // The inserted rules replace the current selection, so they stay selected for a
                // following move or copy.
                listRules.SelectedItems.Clear();
                foreach (AttributeGenerationRule rule in items)
                {
                    RuleCollection.Insert(index++, rule);
                    listRules.SelectedItems.Add(rule);
                    count++;
                }
            }

            ListBoxHelper.UpdateFocus(listRules);

            return count;
        }

        private void menuCopyPasteOpened(object sender, RoutedEventArgs e)
        {
            var menu = e.OriginalSource as ContextMenu;
            // The paste entry must be the last item of the context menu.
            var menuItemPaste = menu.Items[menu.Items.Count - 1] as MenuItem;
            menuItemPaste.IsEnabled = CanPaste();
        }

        /// <summary>
        /// Both a check and a loader: it clears the cache, then refills it from the clipboard.
        /// Rules with an empty target attribute name are dropped, and any deserialization error is
        /// swallowed and treated as nothing to paste.
        /// </summary>
        private bool CanPaste()
        {
            bool result = false;
            _cachedRulesToInsert = null;
            string line = Clipboard.GetText(TextDataFormat.UnicodeText);
            if (!string.IsNullOrEmpty(line))
            {
                try
                {
                    var rules = AttributeRulesManager.DeserializeRules(line);
                    var rulesToCache = new List<AttributeGenerationRule>();
                    foreach (AttributeGenerationRule attributeGenerationRule in rules)
                    {
                        if (!string.IsNullOrEmpty(attributeGenerationRule.TargetAttributeName))
                        {
                            rulesToCache.Add(attributeGenerationRule);
                        }
                    }
                    if (rulesToCache.Count > 0)
                    {
                       _cachedRulesToInsert = rulesToCache;
                        result = true;
                    }

                }
                catch
                {

                }
            }

            return result;
        }

        /// <summary>
        /// Edit and remove are enabled whenever the command parameter, normally the selected rule,
        /// is not null.
        /// </summary>
        private bool CanExecuteWorkWithSelectedRules(object rule)
        {
            return rule != null;
        }
    }
}
