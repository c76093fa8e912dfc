/*
 * Edits the ordered rule collection bound to AttributeRules. The constructor builds the rule
 * templates: an attribute-value template, a by-rule template, and one extension template per
 * extension adapter. Lazily created commands add a clone of a template or edit the selected rule
 * in place. Each opens a dialog chosen by rule type, and the collection changes only when the
 * dialog is confirmed. Move and remove act on the listRules selection. Copy puts the selected
 * rules on the clipboard as serialized text. Opening the context menu parses the clipboard and
 * caches the rules that can be pasted, and paste inserts them after the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.BasicControls;
using Torritix.QuickConnect.UI.BasicControls.ViewModels;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
	/// <summary>
	/// Interaction logic for NamingRulesControl.xaml
	/// </summary>
	public partial class NamingRulesControl : AdvancedUserControl
	{
		public static readonly DependencyProperty AttributeRulesProperty =
			DependencyProperty.Register("AttributeRules", typeof(ValueGenerationRuleCollection), typeof(NamingRulesControl));

		/// <summary>
		/// AddRuleCommand's integer parameter indexes this list, so the attribute template is 0,
		/// the by-rule template is 1, and the extension templates follow in adapter order.
		/// </summary>
		private readonly List<ValueGenerationRule> _rulesTemplates = new List<ValueGenerationRule>
			{
				ValueGenerationRuleFactory.CreateAttributeValueRule(),
				ValueGenerationRuleFactory.CreateByRuleValueRule()
			};
		/// <summary>
		/// Set on Loaded from DataContext. It is null before then, or if the DataContext is not a
		/// WorkflowStepData, and the dialogs in AddEditRule dereference it.
		/// </summary>
		private WorkflowStepData _data;
		/// <summary>
		/// Filled by CanPaste when the menu opens, then inserted and cleared by menuPaste_Click;
		/// without that earlier CanPaste, paste inserts nothing.
		/// </summary>
		private List<ValueGenerationRule> _cachedRulesToInsert = null;
		private ICommand _addRuleCommand;
		private ICommand _editRuleCommand;
		private ICommand _removeRulesCommand;
		private ICommand _moveRuleCommand;

		public NamingRulesControl()
		{
			InitializeComponent();
			Loaded += NamingRulesControl_Loaded;

			FillExtensionsRules();
		}

		private void NamingRulesControl_Loaded(object sender, RoutedEventArgs e)
		{
			_data = DataContext as WorkflowStepData;
			// The context menu stays visible only while AttributeRules is null or empty.
			listRules.ContextMenu.Visibility = (AttributeRules != null && AttributeRules.Count > 0)
				? Visibility.Collapsed
				: Visibility.Visible;
		}

		private void FillExtensionsRules()
		{
			var adapters = LocalConfiguration.ExtensionsManager.GetExtensionAdapters(ExtensionTargets.ValueGenerationRule);

			ValueGenerationRule extensionRule;
			foreach (IExtensionAdapter adapter in adapters)
			{
				extensionRule = ValueGenerationRuleFactory.CreateExtensionRule();
				extensionRule.AsExtensionRule.Extension = new ExtensionCommand(){ Id = adapter.Id};
				_rulesTemplates.Add(extensionRule);
			}
		}

		public ValueGenerationRuleCollection AttributeRules
		{
			get { return (ValueGenerationRuleCollection)GetValue(AttributeRulesProperty); }
			set { SetValue(AttributeRulesProperty, value); }
		}

		public List<ValueGenerationRule> RulesTemplates { get { return _rulesTemplates; } }
		public ICommand AddRuleCommand
		{
			get
			{
				if (_addRuleCommand == null)
				{
					_addRuleCommand =
						new DelegateCommand<int>(i => AddEditRule(_rulesTemplates[i], false));
				}
				return _addRuleCommand;
			}
		}

		public ICommand EditRuleCommand
		{
			get
			{
				if (_editRuleCommand == null)
				{
					_editRuleCommand =
						new DelegateCommand<ValueGenerationRule>(rule => AddEditRule(rule, true), CanExecuteWorkWithSelectedRules);
				}
				return _editRuleCommand;
			}
		}

		public ICommand RemoveRulesCommand
		{
			get
			{
				if (_removeRulesCommand == null)
				{
					_removeRulesCommand =
						new DelegateCommand<object>(o => RemoveSelectedRules(), CanExecuteWorkWithSelectedRules);
				}
				return _removeRulesCommand;
			}
		}


		public ICommand MoveRuleCommand
		{
			get
			{
				if (_moveRuleCommand == null)
				{
					_moveRuleCommand =
						new DelegateCommand<object>(MoveRule, CanExecuteMoveRule);
				}
				return _moveRuleCommand;
			}
		}

		/// <summary>
		/// Shared by the edit and remove commands, which are enabled only while an item is
		/// selected.
		/// </summary>
		private bool CanExecuteWorkWithSelectedRules(object o)
		{
			return (listRules.SelectedIndex != -1);
		}

		private void UpdateSelectedAttributeRule(ValueGenerationRule newRule)
		{
			int idx = listRules.SelectedIndex;

			AttributeRules[idx] = newRule;

			listRules.SelectedIndex = idx;
		}

		private void AddEditRule(ValueGenerationRule ruleTemplate, bool isEdit)
		{
			// An add works on a clone, so the template is never changed; an edit changes the
			// selected rule object itself. A rule type without a case opens no dialog.
			var rule = isEdit ? ruleTemplate : ruleTemplate.Clone();
			switch (ruleTemplate.RuleType)
			{
				case ValueGenerationRuleType.AttributeValue:
					{
						AttributesSelectionDialogViewModel selectDialogModel = new AttributesSelectionDialogViewModel(_data.SourceSchemaAttributes);
						AttributesSelectionDialog selectDialog = new AttributesSelectionDialog
						{
							PageIcon = _data.SourceConnectionData.ConnectorIcon
						};
						if ((CommonDialog.ShowDialog(selectDialog, selectDialogModel) ?? false))
						{
							rule.AsAttributeValueRule.SourceAttributeName = selectDialogModel.SelectedAttribute.Name;
							AddIfNeeded(rule, isEdit);
						}
					}
					break;

				case ValueGenerationRuleType.StringValue:
					{
						// The dialog edits a further clone, so cancelling leaves rule untouched;
						// only on confirm is its InnerRule copied back.
						AttributeRuleData data = new AttributeRuleData
						{
							Rule = rule.Clone(),
							ObjectSchema = _data.SourceSchemaAttributes,
							ConnectorIcon = _data.SourceConnectionData.ConnectorIcon
						};
						if ((CommonDialog.ShowDialog(new AttributeRuleConfigurationDialog(), data) ?? false))
						{
							rule.InnerRule = data.Rule.InnerRule;
							AddIfNeeded(rule, isEdit);
						}
					}
					break;

				case ValueGenerationRuleType.Extension:
					{
						// The adapter starts from the rule's current extension command, and on
						// confirm its new configuration replaces that command.
						var extAdapter = LocalConfiguration.ExtensionsManager.CreateExtensionAdapter(rule.AsExtensionRule.Extension);
						extAdapter.SetConfiguration(rule.AsExtensionRule.Extension);

						if (ExtensionsHelper.ShowExtensionUI(extAdapter))
						{
							var command = extAdapter.GetConfiguration();
							rule.AsExtensionRule.Extension = command;

							AddIfNeeded(rule, isEdit);
						}
					}
					break;
			}
			// Runs even when the dialog was cancelled; it selects the last item, which is the new
			// rule only if one was added.
			if (!isEdit)
			{
				listRules.SelectedIndex = (listRules.Items.Count - 1);
				ListBoxHelper.UpdateFocus(listRules);
			}
		}

		/// <summary>
		/// Adding appends the rule. Editing keeps the same object in the collection, so the default
		/// view is refreshed to redraw it.
		/// </summary>
		private void AddIfNeeded(ValueGenerationRule rule, bool isEdit)
		{
			if (!isEdit)
			{
				AttributeRules.Add(rule);
			}
			else
			{
				CollectionViewSource.GetDefaultView(AttributeRules).Refresh();
			}
		}

		/// <summary>
		/// The parameter "-1" means up and any other string means down. With 3 items and index 2
		/// selected, up is allowed and down is not.
		/// </summary>
		private bool CanExecuteMoveRule(object shift)
		{
			if (shift != null)
			{
				bool up = shift.Equals("-1");
				if (listRules.SelectedIndex != -1)
				{
					if (!up)
					{
						return (listRules.SelectedIndex < (listRules.Items.Count - 1));
					}
					else
					{
						return (listRules.SelectedIndex > 0);
					}
				}
				else
					return false;
			}
			else
				return false;
		}

		private void MoveRule(object shiftStr)
		{
			// With index 1 selected and "-1", the rule moves from 1 to 0.
			var shift = int.Parse(shiftStr as string);
			var src = listRules.SelectedIndex;
			var dest = listRules.SelectedIndex + shift;
			AttributeRules.MoveRule(src, dest);
			ListBoxHelper.UpdateFocus(listRules);
		}

		private void RemoveSelectedRules()
		{
			ListBoxHelper.RemoveSelectedItems(listRules, AttributeRules);
		}

		private void menuCopy_Click(object sender, RoutedEventArgs e)
		{
			var selectedRules = new List<ValueGenerationRule>();
			foreach (ValueGenerationRule item in listRules.SelectedItems)
			{
				selectedRules.Add(item);
			}
			
			// The rules are serialized as a list, which is the first format CanPaste tries.
			var data = DataContractSerializationTools.Serialize(selectedRules);
			Clipboard.SetText(data, TextDataFormat.UnicodeText);

		}

		private void menuPaste_Click(object sender, RoutedEventArgs e)
		{
			if (_cachedRulesToInsert != null)
			{
				// With no selection this is -1 + 1 = 0, so pasted rules go to the top, in
				// clipboard order.
				int insertIndex = (listRules.SelectedIndex + 1);

				foreach (var ruleToInsert in _cachedRulesToInsert)
				{
					var ruleFound = false;
					foreach (var rule in AttributeRules)
					{
						// Rules are matched by XmlRepresentation. Inserted rules join
						// AttributeRules at once, so a second identical rule in the same paste is
						// skipped as well.
						if (rule.XmlRepresentation.Equals(ruleToInsert.XmlRepresentation))
						{
							ruleFound = true;
							break;
						}
					}

					if (!ruleFound)
					{
						AttributeRules.Insert(insertIndex++, ruleToInsert);
					}
				}

				// Clearing means another paste needs the menu to be reopened.
				_cachedRulesToInsert = null;
			}

			ListBoxHelper.UpdateFocus(listRules);
		}

		private void menuCopyPasteOpened(object sender, RoutedEventArgs e)
		{
			var contextMenu = e.OriginalSource as ContextMenu;
			// The paste entry must be the last item of the menu.
			var pasteMenuItem = contextMenu.Items[contextMenu.Items.Count - 1] as MenuItem;
			pasteMenuItem.IsEnabled = CanPaste();
		}

		private bool CanPaste()
		{
			bool res = false;

			// The cache is cleared first, so rules from an earlier clipboard never stay behind.
			_cachedRulesToInsert = null;

			var text = Clipboard.GetText(TextDataFormat.UnicodeText);

			if (!String.IsNullOrEmpty(text))
			{
				List<ValueGenerationRule> rules = null;
				try {
					// First tries a serialized rule list, then the AttributeRulesManager format,
					// taking each ValueRule. Any failure leaves rules null, and paste is disabled.
					try
					{
						rules = DataContractSerializationTools.Deserialize<List<ValueGenerationRule>>(text);
					}
					catch { /* Ignore deserialization error */ }

					if (rules == null)
					{
						var attributeRules = AttributeRulesManager.DeserializeRules(text);
						if (attributeRules != null)
						{
							rules = attributeRules.Select(r => r.ValueRule).ToList();
						}
					}
				} catch { /* Ignore errors */ }

				if (rules != null)
				{
					// Rule and Extension rules are dropped, and paste is enabled only if at least
					// one rule remains.
					rules =
						rules.Where(
							r =>
							(r.RuleType != ValueGenerationRuleType.Rule)
							&&
							(r.RuleType != ValueGenerationRuleType.Extension)
							).ToList();

					if (rules.Count > 0)
					{
						_cachedRulesToInsert = rules;
						res = true;
					}
				}
			}

			return res;
		}

	}
}
