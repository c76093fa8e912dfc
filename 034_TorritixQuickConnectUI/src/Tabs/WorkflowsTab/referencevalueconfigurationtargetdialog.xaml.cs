/*
 * Code-behind for a dialog page that edits how references to target-side object types are filtered
 * for one AttributeGenerationRule. A combo box with three modes sets the IgnoredTargetTypesEnabled
 * and InvertIgnoredTargetTypes flags on the rule's ReferencesSyncOptions, and LoadData turns those
 * flags back into a combo index through SelectCombo. Two routed commands add or remove type names
 * in IgnoredTargetTypes. Added names come from the target connection's schema classes in the
 * cached SyncDataContext. AttributeRule must be assigned before LoadData, and Validate rejects a
 * filtering mode whose list is empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.ServiceModel;
using System.Windows.Data;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.UI.BasicControls;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
	public partial class ReferenceValueConfigurationTargetDialog : DialogPage
	{
		#region Statics

		/// <summary>
		/// The rule under edit. Its ReferencesSyncOptions are changed in place by the selection
		/// handler and both commands, so every edit goes straight into this object.
		/// </summary>
		public static readonly DependencyProperty AttributeRuleProperty = DependencyProperty.Register("AttributeRule", typeof(AttributeGenerationRule),
																					   typeof(ReferenceValueConfigurationTargetDialog), new PropertyMetadata(null));

		/// <summary>
		/// Display text mapped to option values 0, 1 and 2 for the mode combo box. The constructor
		/// fills it, and the selection handler switches on these values.
		/// </summary>
		public static readonly DependencyProperty TargetIgnoreOptionsProperty = DependencyProperty.Register("TargetIgnoreOptions", typeof(Dictionary<string, int>),
																					   typeof(ReferenceValueConfigurationTargetDialog), new PropertyMetadata(null));

		//******************************************************************

		private static RoutedCommand _addTargetObject = new RoutedCommand();
		/// <summary>
		/// The static commands are shared by all instances. Each instance binds its own handlers in
		/// the constructor, so commands raised inside a dialog reach that dialog's rule.
		/// </summary>
		private static RoutedCommand _removeTargetObject = new RoutedCommand();

		#endregion

		#region Public Properties

		/// <summary>
		/// Property representing the contextual attribute generation rule
		/// </summary>
		public AttributeGenerationRule AttributeRule
		{
			get { return (AttributeGenerationRule)GetValue(AttributeRuleProperty); }
			set { SetValue(AttributeRuleProperty, value); }
		}

		/// <summary>
		/// Property representing the available target connector ignore options
		/// </summary>
		public Dictionary<string, int> TargetIgnoreOptions
		{
			get { return (Dictionary<string, int>)GetValue(TargetIgnoreOptionsProperty); }
			set { SetValue(TargetIgnoreOptionsProperty, value); }
		}

		/// <summary>
		/// Property representing whether or not the target object list should be disabled
		/// </summary>
		public bool IsTargetListEnabled
		{
			// Returns false with no selection (index -1) or with option 0, and true for options 1
			// and 2. For example, the "Ignore references" entry, value 1, enables the list.
			get
			{
				if (comboUseTargetIgnoreList.SelectedIndex == -1)
				{
					return false;
				}

				return ((KeyValuePair<string, int>)comboUseTargetIgnoreList.SelectedItem).Value == 0 ? false : true; ;
			}
		}

		/// <summary>
		/// Property representing the routedCommand to add an object to the list
		/// </summary>
		public static RoutedCommand AddTargetObject
		{
			get { return _addTargetObject; }
		}

		/// <summary>
		/// Property representing the routedCommand to remove an object from the list
		/// </summary>
		public static RoutedCommand RemoveTargetObject
		{
			get { return _removeTargetObject; }
		}

		#endregion

		#region Private Data Members

		/// <summary>
		/// Reassigned whenever DataContext changes. It is null if the context is not a
		/// SyncDataContext, and the add command takes the target connection from it.
		/// </summary>
		private SyncDataContext _data;

		#endregion

		#region Constructors

		public ReferenceValueConfigurationTargetDialog()
		{
			this.InitializeComponent();

			DataContextChanged += (sender, e) =>
			{
				this._data = this.DataContext as SyncDataContext;
			};

			this.CommandBindings.Add(new CommandBinding(AddTargetObject, ExecuteAddTargetObject));
			// Remove is gated by CanExecute on a selected list item; Add has no such check.
			this.CommandBindings.Add(new CommandBinding(RemoveTargetObject, ExecuteRemoveTargetObject, CanExecuteRemoveTargetObject));

			// Load up the combobox items
			this.TargetIgnoreOptions = new Dictionary<string, int>()
				{
					{ "Process references to all object types", 0},
					{ "Ignore references to object types added below", 1},
					{ "Only process references to object types added below", 2}
				};
		}

		#endregion

		#region Overrides

		public override void LoadData()
		{
			base.LoadData();

			// Picks the combo index that matches the stored target flags. AttributeRule is
			// dereferenced, so it must already be assigned.
			SelectCombo(this.comboUseTargetIgnoreList, this.AttributeRule.ReferencesSyncOptions.IgnoredTargetTypesEnabled, this.AttributeRule.ReferencesSyncOptions.InvertIgnoredTargetTypes);
		}

		#endregion

		#region Handlers

		private void CanExecuteRemoveTargetObject(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (this.TargetObjectList.SelectedItem == null) ? false : true;
		}
		//******************************************************************

		private void ExecuteRemoveTargetObject(object sender, ExecutedRoutedEventArgs e)
		{
			// The type name arrives in e.Parameter. The rule is changed only when the user answers
			// Yes.
			if (QCMessageBox.Show(string.Format("Are you sure you want to remove the '{0}' item from the list?", e.Parameter), string.Format("Remove '{0}' from the list?", e.Parameter), InformationWindowType.YesNo) == true)
			{
				this.AttributeRule.ReferencesSyncOptions.IgnoredTargetTypes.Remove((string)e.Parameter);
				// Refreshing the default view makes the list show the collection as it is after
				// the removal.
				CollectionViewSource.GetDefaultView(this.TargetObjectList.ItemsSource).Refresh();
			}
			else
			{
				return;
			}
		}
		//******************************************************************

		private void ExecuteAddTargetObject(object sender, ExecutedRoutedEventArgs e)
		{
			ClassSelectionDialog dialog = new ClassSelectionDialog();
			// The icon and class choices are taken from the target connection, so only target
			// schema classes are offered.
			dialog.PageIcon = this._data.TargetConnectionData.ConnectorIcon;

			var dialogVm = new BasicControls.ViewModels.ClassSelectionDialogViewModel(this._data.TargetConnectionData.ConnectorSchemaClasses);

			if (CommonDialog.ShowDialog(dialog, dialogVm) == true)
			{
				// Appends the chosen class's Name as returned; this method does not look for an
				// existing entry first.
				this.AttributeRule.ReferencesSyncOptions.IgnoredTargetTypes.Add(dialogVm.SelectedClass.Name);
				CollectionViewSource.GetDefaultView(this.TargetObjectList.ItemsSource).Refresh();
			}
			else
			{
				return;
			}

		}

		private void comboUseTargetIgnoreList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// With no rule assigned, the selection is not written anywhere and IsTargetListEnabled
			// is not re-announced.
			if (this.AttributeRule == null)
			{
				return;
			}

			KeyValuePair<string, int> selectedItem = (KeyValuePair<string, int>)this.comboUseTargetIgnoreList.SelectedItem;

			switch (selectedItem.Value)
			{
				case (0):
					{
						// Mode 0 clears only the enabled flag. InvertIgnoredTargetTypes is left as
						// it was, and SelectCombo ignores it while disabled.
						this.AttributeRule.ReferencesSyncOptions.IgnoredTargetTypesEnabled = false;
						break;
					}

				case (1):
					{
						this.AttributeRule.ReferencesSyncOptions.IgnoredTargetTypesEnabled = true;
						this.AttributeRule.ReferencesSyncOptions.InvertIgnoredTargetTypes = false;
						break;
					}

				case (2):
					{
						// Mode 2 sets both flags true, which inverts the list so that only the
						// listed target types are processed.
						this.AttributeRule.ReferencesSyncOptions.IgnoredTargetTypesEnabled = true;
						this.AttributeRule.ReferencesSyncOptions.InvertIgnoredTargetTypes = true;
						break;
					}
			}

			// Notify that the enabled state of the target object list should be updated
			this.Notify("IsTargetListEnabled");
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Disabled gives index 0 regardless of direction. Enabled gives 1, or 2 when direction is
		/// true. For example, the flags true and true select index 2, the only-process mode.
		/// </summary>
		private void SelectCombo(ComboBox cb, bool isEnabled, bool direction)
		{
			int selectedIndex = 0;

			if (isEnabled == true)
			{
				selectedIndex = 1;

				// default to direction true
				if (direction == true)
				{
					selectedIndex = 2;
				}
			}

			cb.SelectedIndex = selectedIndex;
		}

		//******************************************************************

		/// <summary>
		/// Validates the input that the user has selected in the combobox and ensures that there are object types added in the list
		/// </summary>
		/// <returns>Whether or not the selected combobox settings are valid</returns>
		public override bool Validate()
		{
			// Any mode other than index 0, -1 included, needs at least one listed type. For
			// example, mode 2 with no items warns the user and returns false.
			if(this.comboUseTargetIgnoreList.SelectedIndex != 0 && this.TargetObjectList.Items.Count == 0)
			{
				QCMessageBox.Show("You must add at least one object type to the list.", "No object types added", InformationWindowType.Warn);
				return false;
			}

			return true;
		}

		#endregion
	}
}
