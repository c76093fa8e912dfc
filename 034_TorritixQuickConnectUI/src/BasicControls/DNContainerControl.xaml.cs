/*
 * Lets the user choose how a container is picked: either a fixed container chosen on the target
 * connector, or one of several value-generation rules, including extension rules. A list of rule
 * templates backs the choices. The command takes an index into that list, opens the matching
 * dialog and publishes the result through the two-way SelectedContainerRule property. Each change
 * to that property or to TargetConnectionData resolves a fixed container's id into a displayable
 * ContainerEntry. On load, the template that matches the bound rule is replaced by that rule, and
 * its index is exposed for the view.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.Tabs.WorkflowsTab;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.BasicControls
{
	/// <summary>
	/// Interaction logic for DNContainerControl.xaml
	/// </summary>
	public partial class DNContainerControl : AdvancedUserControl
	{
		public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(DNContainerControl));

		public static readonly DependencyProperty SourceConnectionDataProperty = DependencyProperty.Register("SourceConnectionData", typeof(ConnectionData), typeof(DNContainerControl), new PropertyMetadata(null));
		public static readonly DependencyProperty SourceClassSchemaProperty = DependencyProperty.Register("SourceClassSchema", typeof(ClassSchemaDefinition), typeof(DNContainerControl), new PropertyMetadata(null));
		public static readonly DependencyProperty TargetConnectionDataProperty = DependencyProperty.Register("TargetConnectionData", typeof(ConnectionData), typeof(DNContainerControl), new PropertyMetadata(TargetConnectionDataChangedCallback));

		public static readonly DependencyProperty SelectedContainerRuleProperty = DependencyProperty.Register("SelectedContainerRule", typeof(ContainerRule), typeof(DNContainerControl),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SelectedContainerRuleChangedCallback));

		private Logger _log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Index in ContainersCache of the template that matched the bound rule at load; it stays 0
		/// if Loaded finds no match.
		/// </summary>
		private int _configuredContainerIndex;
		private ContainerEntry _selectedContainerEntry;
		private ICommand _changeDNContainerCommand;

		/// <summary>
		/// Choice templates, addressed by the command's integer parameter, in this order: fixed
		/// container, by-rule value, parent object, a null slot, null value. Extension rules are
		/// inserted just before the last two entries, so with one extension the null slot moves
		/// from index 3 to 4 and the null-value rule from 4 to 5.
		/// </summary>
		private readonly List<ContainerRule> _containersCache = new List<ContainerRule>
		{
			new ContainerRule(new ContainerNode()),
			new ContainerRule(ValueGenerationRuleFactory.CreateByRuleValueRule()),
			new ContainerRule(ValueGenerationRuleFactory.CreateParentObjectRule()),
			null,
			new ContainerRule(ValueGenerationRuleFactory.CreateNullValueRule())
		};

		public int ConfiguredContainerIndex
		{
			get { return _configuredContainerIndex; }
			set
			{
				_configuredContainerIndex = value;
				Notify("ConfiguredContainerIndex");
			}
		}

		public List<ContainerRule> ContainersCache => _containersCache;

		public string Description
		{
			get { return (string)GetValue(DescriptionProperty); }
			set { SetValue(DescriptionProperty, value); }
		}

		public ConnectionData SourceConnectionData
		{
			get { return (ConnectionData)GetValue(SourceConnectionDataProperty); }
			set { SetValue(SourceConnectionDataProperty, value); }
		}

		public ClassSchemaDefinition SourceClassSchema
		{
			get { return (ClassSchemaDefinition)GetValue(SourceClassSchemaProperty); }
			set { SetValue(SourceClassSchemaProperty, value); }
		}

		public ConnectionData TargetConnectionData
		{
			get { return (ConnectionData)GetValue(TargetConnectionDataProperty); }
			set { SetValue(TargetConnectionDataProperty, value); }
		}

		public ContainerRule SelectedContainerRule
		{
			get { return (ContainerRule)GetValue(SelectedContainerRuleProperty); }
			set { SetValue(SelectedContainerRuleProperty, value); }
		}

		public ContainerEntry SelectedContainerEntry
		{
			get { return _selectedContainerEntry; }
			set
			{
				_selectedContainerEntry = value;
				Notify("SelectedContainerEntry");
			}
		}

		/// <summary>
		/// Created once, on first read. The parameter is an index into ContainersCache, and an
		/// index outside the list throws from the indexer.
		/// </summary>
		public ICommand ChangeDNContainerCommand
		{
			get
			{
				if (_changeDNContainerCommand == null)
				{
					_changeDNContainerCommand = new DelegateCommand<int>(
						i =>
						{
							ChangeDNContainer(_containersCache[i]);
						});
				}

				return _changeDNContainerCommand;
			}
		}

		public DNContainerControl()
		{
			InitializeComponent();
			// The extension templates are added in the constructor, before Loaded fires, so
			// GetRuleIndex can already match a bound extension rule when the control loads.
			Loaded += DNContainerControl_Loaded;

			// Add extensions rules to cache
			FillExtensionsRules();
		}

		private void DNContainerControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Replacing the template with the bound rule makes a later command on that index
			// reopen the user's existing settings rather than defaults. When GetRuleIndex cannot
			// place the rule (-1), the cache and the index stay unchanged.
			if (SelectedContainerRule != null)
			{
				// Update cache with user input
				int index = GetRuleIndex(SelectedContainerRule);
				if (index >= 0)
				{
					_containersCache[index] = SelectedContainerRule;
					ConfiguredContainerIndex = index;
				}
			}
		}

		private void FillExtensionsRules()
		{
			foreach (IExtensionAdapter extensionAdapter in LocalConfiguration.ExtensionsManager.GetExtensionAdapters(ExtensionTargets.ValueGenerationRule))
			{
				var extensionRule = ValueGenerationRuleFactory.CreateExtensionRule();
				extensionRule.AsExtensionRule.Extension = new ExtensionCommand { Id = extensionAdapter.Id };

				// Inserting at Count - 2 keeps the null slot and the null-value rule last, and
				// each new extension lands after the previous ones, so adapter order is kept.
				_containersCache.Insert(_containersCache.Count - 2, new ContainerRule(extensionRule));
			}
		}

		private void ChangeDNContainer(ContainerRule rule)
		{
			// The entry is set before the rule. When the rule's container id equals the picked Id,
			// the rule's change callback then finds a matching entry and skips a second lookup
			// through the connector.
			if (rule.IsFixedContainer)
			{
				DNContainerInput page = new DNContainerInput();
				page.ConnectedSystem = TargetConnectionData.Connector;
				page.PageIcon = TargetConnectionData.ConnectorIcon;
				bool? ret = CommonDialog.ShowDialog(page);
				if (ret.GetValueOrDefault() == true)
				{
					SelectedContainerEntry = page.SelectedObject;
					SelectedContainerRule = new ContainerRule(new ContainerNode(page.SelectedObject.Id));
				}
			}
			else
			{
				switch (rule.Rule.RuleType)
				{
					case ValueGenerationRuleType.AttributeValue:
						// The dialog edits a clone, so cancelling leaves the template untouched.
						// On OK, the inner rule is copied back into the template so that reopening
						// starts from the last accepted choice, and a new ContainerRule wraps the
						// edited clone.
						var attributeRuleData = new AttributeRuleData
						{
							Rule = rule.Rule.Clone(),
							ObjectSchema = SourceConnectionData.GetAttributes(SourceClassSchema.Name),
							ConnectorIcon = SourceConnectionData.ConnectorIcon
						};

						var dialog = new AttributeRuleConfigurationDialog();

						bool? res = CommonDialog.ShowDialog(dialog, attributeRuleData);

						if (res.GetValueOrDefault() == true)
						{
							rule.Rule.InnerRule = attributeRuleData.Rule.InnerRule;
							SelectedContainerRule = new ContainerRule(attributeRuleData.Rule);
						}
						break;
					case ValueGenerationRuleType.ParentObject:
						SelectedContainerRule = new ContainerRule(ValueGenerationRuleFactory.CreateParentObjectRule());
						break;
					// The adapter is loaded with the configuration saved on the template. Once its
					// UI is accepted, the returned configuration is written back into that same
					// template and then published in a fresh ContainerRule.
					case ValueGenerationRuleType.Extension:
						var ext = LocalConfiguration.ExtensionsManager.CreateExtensionAdapter(rule.Rule.AsExtensionRule.Extension);
						ext.SetConfiguration(rule.Rule.AsExtensionRule.Extension);

						if (ExtensionsHelper.ShowExtensionUI(ext))
						{
							var result = ext.GetConfiguration();
							rule.Rule.AsExtensionRule.Extension = result;
							SelectedContainerRule = new ContainerRule(rule.Rule);
						}
						break;
					// Null value is stored as no rule at all; the change callback then clears
					// SelectedContainerEntry.
					case ValueGenerationRuleType.NullValue:
						SelectedContainerRule = null;
						break;
				}
			}
		}

		/// <summary>
		/// Runs when the bound rule changes. The refill is not forced here, so an entry that
		/// already shows the same container id is kept.
		/// </summary>
		private static void SelectedContainerRuleChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = d as DNContainerControl;
			control.FillContainerEntry(false);
		}

		/// <summary>
		/// A different target connection can resolve the same id differently, so the lookup is
		/// forced even when the shown entry's Id already matches.
		/// </summary>
		private static void TargetConnectionDataChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = d as DNContainerControl;
			control.FillContainerEntry(true);
		}

		private void FillContainerEntry(bool forceRefill)
		{
			ContainerRule rule = SelectedContainerRule;
			// With no rule, or with a value-generation rule, there is no fixed container to show.
			if (rule == null || rule.IsValueGenerationRule)
			{
				SelectedContainerEntry = null;
				return;
			}
			// A lookup happens only when it is forced, when no entry is shown yet, or when the
			// shown entry's Id differs from the rule's container id.
			if (forceRefill || SelectedContainerEntry == null || SelectedContainerEntry.Id != rule.FixedContainer.ContainerId)
			{
				ContainerEntry entry = null;
				// Without a connector, a placeholder shows the raw id as both name and Id, with
				// the path marked as not resolved.
				if (TargetConnectionData == null || TargetConnectionData.Connector == null)
				{
					entry = CreateNoteResolvedContainerEntry(rule.FixedContainer);
				}
				else
				{
					try
					{
						entry = TargetConnectionData.Connector.LookupContainerById(rule.FixedContainer.ContainerId);
					}
					catch (Exception ex)
					{
						// The failure is logged at debug level and replaced by the same
						// placeholder, so an unreachable connector still lets the control display
						// the rule.
						_log.DebugException(String.Format("Failed to lookup container. id: {0}", rule.FixedContainer.ContainerId), ex);
						entry = CreateNoteResolvedContainerEntry(rule.FixedContainer);
					}
				}

				SelectedContainerEntry = entry;
			}
		}

		private ContainerEntry CreateNoteResolvedContainerEntry(ContainerNode fromNode)
		{
			return new ContainerEntry
			{
				DisplayName = fromNode.ContainerId,
				Id = fromNode.ContainerId,
				ParentPrintablePath = "<not resolved>"
			};
		}

		/// <summary>
		/// Matches by kind, not by identity. Any fixed-container rule maps to the single fixed
		/// slot. Extension rules must also share the extension Id. Other value rules match the
		/// first template with the same RuleType. A null rule maps to the null slot (index 3 with
		/// no extensions), and a non-fixed rule without an inner Rule gives -1.
		/// </summary>
		private int GetRuleIndex(ContainerRule rule)
		{
			if (rule == null)
			{
				return _containersCache.FindIndex(r => r == null);
			}

			if (rule.IsFixedContainer)
			{
				return _containersCache.FindIndex(r => r != null && r.IsFixedContainer);
			}

			if (rule.Rule != null)
			{
				if (rule.Rule.RuleType == ValueGenerationRuleType.Extension)
				{
					return _containersCache.FindIndex(r => r != null && r.Rule != null && r.Rule.RuleType == ValueGenerationRuleType.Extension
					                                       && r.Rule.AsExtensionRule.Extension.Id.Equals(rule.Rule.AsExtensionRule.Extension.Id));
				}
				return _containersCache.FindIndex(r => r != null && r.Rule != null && r.Rule.RuleType == rule.Rule.RuleType);
			}

			return -1;
		}
	}
}
