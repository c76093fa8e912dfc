/*
 * Edits a by-rule value generation rule whose parts are shown in listParts and stored in
 * _data.Rule.AsByRuleValueRule.RuleEntries. Routed commands add, edit, remove and reorder those
 * parts. Add and edit open a PVGDialog and write its RuleEntry back into the collection. After
 * every change UpdateControls refreshes the list and txtValue. Pasting first runs CanPaste, which
 * parses clipboard text into rules and caches the usable ones, then DoPasteRule swaps the whole
 * rule for a cached one. The command handlers dereference _data, so DataContext must already be an
 * AttributeRuleData when they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UI.UICommon.Commands;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.UI.Tabs.WorkflowsTab;
using Torritix.QuickConnect.UI.UICommon;

namespace Torritix.QuickConnect.UI
{
    public partial class AttributeRuleConfigurationDialog : DialogPage
    {
        /// <summary>
        /// Filled only by CanPaste and read by DoPasteRule; it is null unless the last clipboard
        /// check found at least one rule of type Rule.
        /// </summary>
        private List<ValueGenerationRule> _cachedRulesToInsert;

        AttributeRuleData _data = null;

        public AttributeRuleConfigurationDialog()
        {
            InitializeComponent();

            // Set up command bindings
            CommandBindings.Add(new CommandBinding(RuleCommands.Add, ExecutedAddRule));
            CommandBindings.Add(new CommandBinding(RuleCommands.Edit, ExecutedEditRule, CanExecuteEditRule));
            CommandBindings.Add(new CommandBinding(RuleCommands.Remove, ExecutedRemoveRule, CanExecuteRemoveRule));
            CommandBindings.Add(new CommandBinding(RuleCommands.Move, ExecutedMoveRule, CanExecuteMoveRule));

            // When the data context is changed, set the _data variable for 
            // easy access
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(AttributeRuleConfigurationDialog_DataContextChanged);
        }

        /// <summary>
        /// The as-cast leaves _data null when the new DataContext is not an AttributeRuleData.
        /// </summary>
        void AttributeRuleConfigurationDialog_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _data = DataContext as AttributeRuleData;
        }

        /// <summary>
        /// A parameter of "-1" requires the selection not to be first; any other non-null parameter
        /// requires it not to be last. With three parts and index 0 selected, "-1" gives false and
        /// "1" gives true.
        /// </summary>
        void CanExecuteMoveRule(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Parameter != null)
            {
                Boolean moveDown = e.Parameter.Equals("-1");

                e.CanExecute = listParts.SelectedIndex != -1
                    && (moveDown ? listParts.SelectedIndex > 0 : listParts.SelectedIndex < listParts.Items.Count - 1);
            }
            else
                e.CanExecute = false;

        }

        /// <summary>
        /// The parameter is the signed offset. Index 2 with "-1" removes the entry at 2, reinserts
        /// it at 1 and selects 1. CanExecuteMoveRule keeps the target index in range.
        /// </summary>
        void ExecutedMoveRule(object sender, ExecutedRoutedEventArgs e)
        {
            int moveDir = int.Parse(e.Parameter as string);
            int index = listParts.SelectedIndex;

            RuleEntry entryToMove = listParts.SelectedItem as RuleEntry;
            ValueGenerationRule rule = _data.Rule;

            rule.AsByRuleValueRule.RuleEntries.RemoveAt(index);
            rule.AsByRuleValueRule.RuleEntries.Insert(index + moveDir, entryToMove);

            UpdateControls();
            // The selection is set after the refresh so that it follows the moved entry to its new
            // position.
            listParts.SelectedIndex = index + moveDir;
        }

        void CanExecuteRemoveRule(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = listParts.SelectedIndex != -1;
        }

        void ExecutedRemoveRule(object sender, ExecutedRoutedEventArgs e)
        {
            // Removes the entry by reference to the selected item, not by index.
            _data.Rule.AsByRuleValueRule.RuleEntries.Remove(listParts.SelectedItem as RuleEntry);
            UpdateControls();
        }

        void CanExecuteEditRule(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = listParts.SelectedIndex != -1;
        }

        /// <summary>
        /// The index is captured before the dialog opens. On OK the edited entry replaces the old
        /// one at that same position, so order is kept. On cancel the list is untouched.
        /// </summary>
        void ExecutedEditRule(object sender, ExecutedRoutedEventArgs e)
        {
            RuleEntry entryToEdit = listParts.SelectedItem as RuleEntry;
            Int32 index = listParts.SelectedIndex;
            ValueGenerationRule rule = _data.Rule;


            PVGDialog dlg = new PVGDialog
            {
                ObjectSchema = _data.ObjectSchema,
                ConnectorIcon = _data.ConnectorIcon,
                RuleEntry = entryToEdit
            };

            // Loads the dialog's pages from the existing entry, so it opens with the entry's
            // current settings.
            dlg.LoadDataPages(entryToEdit);


            if (CommonDialog.ShowDialog(dlg).GetValueOrDefault())
            {
                rule.AsByRuleValueRule.RuleEntries.RemoveAt(index);
                rule.AsByRuleValueRule.RuleEntries.Insert(index, dlg.RuleEntry);
                UpdateControls();
            }
        }

        /// <summary>
        /// Starts from a fresh entry from RuleEntryFactory and offers a property page and a
        /// constant page. On OK the entry is appended to the end of the list.
        /// </summary>
        void ExecutedAddRule(object sender, ExecutedRoutedEventArgs e)
        {
            PVGDialog dlg = new PVGDialog
            {
                ObjectSchema = _data.ObjectSchema,
                ConnectorIcon = _data.ConnectorIcon,

                RuleEntry = RuleEntryFactory.CreateAttributeRuleEntry(),
                PagesViewModels = new List<ViewModels.PVGPageViewModel>
                {
                    new ViewModels.PVGPropertyPageViewModel(),
                    new ViewModels.PVGConstantPageViewModel()
                }
            };

            if (CommonDialog.ShowDialog(dlg).GetValueOrDefault())
            {
                _data.Rule.AsByRuleValueRule.RuleEntries.Add(dlg.RuleEntry);

                UpdateControls();
            }
        }

        /// <summary>
        /// Blocks closing the page while the rule has no parts, and tells the user why.
        /// </summary>
        public override bool Validate()
        {
            if (listParts.Items.Count == 0)
            {
                QCMessageBox.Show(
                    "Please, configure at least one rule part",
                    "Rule configuration error",
                    InformationWindowType.Error
                    );
                return false;
            }

            return true;
        }

        private void btnPasteRule_Click(object sender, RoutedEventArgs e)
        {
            // Refreshes the cache from the current clipboard. DoPasteRule shows the error itself
            // when the cache is empty, so the result is not needed here.
            CanPaste();
            DoPasteRule();
        }

        /// <summary>
        /// Rebinding ItemsSource is needed because the new rule brings its own RuleEntries
        /// collection. Without it the list would keep showing the old rule's parts.
        /// </summary>
        void SetNewRule(ValueGenerationRule newRule)
        {
            _data.Rule = newRule;
            listParts.ItemsSource = newRule.AsByRuleValueRule.RuleEntries;
        }

        void UpdateControls()
        {
            // Refreshing the default view makes the list show insertions, removals and moves made
            // directly on the collection.
            CollectionViewSource.GetDefaultView(listParts.ItemsSource).Refresh();
            // Pulls txtValue's Text again from its binding source so it matches the changed rule.
            txtValue.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
        }

        private void txtValue_MouseUp(object sender, MouseButtonEventArgs e)
        {
            txtValue.SelectAll();
        }

        /// <summary>
        /// Uses the first cached rule. Since CanPaste keeps only Rule-type rules, that is the first
        /// such rule on the clipboard.
        /// </summary>
        void DoPasteRule()
        {
            bool pasted = false;
            if (_cachedRulesToInsert != null)
            {
                foreach (ValueGenerationRule r in _cachedRulesToInsert)
                {
                    if (r.RuleType == ValueGenerationRuleType.Rule)
                    {
                        SetNewRule(r);
                        UpdateControls();
                        pasted = true;
                        break;
                    }
                }
            }

            if (!pasted)
            {
                QCMessageBox.Show("The Windows Clipboard contains no rules to paste.", "There is nothing to paste", InformationWindowType.Error);
            }
        }

        /// <summary>
        /// Relies on menuPasteOpened having filled the cache when the menu opened.
        /// </summary>
        private void menuPaste_Click(object sender, RoutedEventArgs e)
        {
            DoPasteRule();
        }

        private void menuPasteOpened(object sender, RoutedEventArgs e)
        {
            ContextMenu parentContextMenu = e.OriginalSource as ContextMenu;
            // Assumes the Paste item is the first item of the context menu.
            MenuItem pasteMenuItem = parentContextMenu.Items[0] as MenuItem;
            // CanPaste also refills the cache that menuPaste_Click will use.
            pasteMenuItem.IsEnabled = CanPaste();
        }

        /// <summary>
        /// Clears the cache, then reads the clipboard as Unicode text. It tries the current
        /// serialized list format first, falling back to the older AttributeGenerationRule format,
        /// and swallows parse failures. For example, a clip holding one Rule-type rule and one of
        /// another type leaves a one-element cache and returns true.
        /// </summary>
        bool CanPaste()
        {
            bool canPaste = false;

            _cachedRulesToInsert = null;
            string clipData = Clipboard.GetText(TextDataFormat.UnicodeText);
            if (!string.IsNullOrEmpty(clipData))
            {
                List<ValueGenerationRule> rules = null;
                try
                {
                    rules = DataContractSerializationTools.Deserialize<List<ValueGenerationRule>>(clipData);
                }
                catch { }
                if (rules == null)
                {
                    // Let's try to deserialize the old clips that were AttributeGenerationRule's.
                    // First, build a list of the value rules; this will be the rule that we load.
                    try
                    {
                        List<AttributeGenerationRule> oldRules = AttributeRulesManager.DeserializeRules(clipData);
                        if (oldRules != null)
                        {
                            // Each old-format entry contributes its ValueRule.
                            rules = (from r in oldRules
                                     select r.ValueRule).ToList<ValueGenerationRule>();
                        }
                    }
                    catch { }
                }
                if (rules != null)
                {
                    rules = (from r in rules
                             where r.RuleType == ValueGenerationRuleType.Rule
                             select r).ToList();
                    if (rules.Count > 0)
                    {
                        _cachedRulesToInsert = rules;
                        canPaste = true;
                    }
                }
            }

            return canPaste;
        }
    }

    /// <summary>
    /// Plain holder used as the dialog's DataContext. Rule is replaced on paste, while ObjectSchema
    /// and ConnectorIcon are passed into every PVGDialog.
    /// </summary>
    public class AttributeRuleData
    {
        private ValueGenerationRule _rule;
        public ValueGenerationRule Rule
        {
            get { return _rule; }
            set { _rule = value; }
        }

        private Torritix.QuickConnect.ServiceModel.Internal.AttributeSchemaCollection _objectSchema = null;
        public Torritix.QuickConnect.ServiceModel.Internal.AttributeSchemaCollection ObjectSchema
        {
            get { return _objectSchema; }
            set { _objectSchema = value; }
        }

        private System.Windows.Media.ImageSource _connectorIcon = null;

        public System.Windows.Media.ImageSource ConnectorIcon
        {
            get { return _connectorIcon; }
            set { _connectorIcon = value; }
        }
    }
}
