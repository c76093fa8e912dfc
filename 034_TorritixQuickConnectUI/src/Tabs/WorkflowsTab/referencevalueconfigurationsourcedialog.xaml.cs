/*
 * Code-behind for a dialog page that edits how references to source-side object types are filtered
 * for one AttributeGenerationRule. A combo box with three modes drives the
 * IgnoredSourceTypesEnabled and InvertIgnoredSourceTypes flags on the rule's
 * ReferencesSyncOptions, and LoadData maps those flags back to a combo index through SelectCombo.
 * Two routed commands add or remove type names in IgnoredSourceTypes. The add path takes its
 * schema classes from the source connection of the cached SyncDataContext. AttributeRule must be
 * set before LoadData runs, and Validate rejects a filtering mode whose list is empty.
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
	public partial class ReferenceValueConfigurationSourceDialog : DialogPage
	{
		#region Statics

		/// <summary>
		/// The rule being edited. LoadData and the command handlers read and change its
		/// ReferencesSyncOptions directly, so every edit goes straight into this object.
		/// </summary>
		public static readonly DependencyProperty AttributeRuleProperty = DependencyProperty.Register("AttributeRule", typeof(AttributeGenerationRule),
																					   typeof(ReferenceValueConfigurationSourceDialog), new PropertyMetadata(null));

		/// <summary>
		/// Pairs of display text and option value for the mode combo box. The constructor fills it,
		/// and the values 0, 1 and 2 are what the selection handler switches on.
		/// </summary>
		public static readonly DependencyProperty SourceIgnoreOptionsProperty = DependencyProperty.Register("SourceIgnoreOptions", typeof(Dictionary<string, int>),
																					   typeof(ReferenceValueConfigurationSourceDialog), new PropertyMetadata(null));

		//******************************************************************

		private static RoutedCommand _addSourceObject = new RoutedCommand();
		/// <summary>
		/// Both commands are static, so all instances of this dialog share them. Each instance
		/// attaches its own handlers through CommandBindings in the constructor.
		/// </summary>
		private static RoutedCommand _removeSourceObject = new RoutedCommand();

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
		/// Property representing the available source connector ignore options
		/// </summary>
		public Dictionary<string, int> SourceIgnoreOptions
		{
			get { return (Dictionary<string, int>)GetValue(SourceIgnoreOptionsProperty); }
			set { SetValue(SourceIgnoreOptionsProperty, value); }
		}

		/// <summary>
		/// Property representing whether or not the source object list should be disabled
		/// </summary>
		public bool IsSourceListEnabled
		{
			// Returns false while nothing is selected (index -1) and for option 0, so the list is
			// enabled only in the ignore and only-process modes. For example, selecting the entry
			// with value 2 gives true.
			get
			{
				if (comboUseSourceIgnoreList.SelectedIndex == -1)
				{
					return false;
				}

				return ((KeyValuePair<string, int>)comboUseSourceIgnoreList.SelectedItem).Value == 0 ? false : true; ;
			}
		}

		/// <summary>
		/// Property representing the routedCommand to add an object to the list
		/// </summary>
		public static RoutedCommand AddSourceObject
		{
			get { return _addSourceObject; }
		}

		/// <summary>
		/// Property representing the routedCommand to remove an object from the list
		/// </summary>
		public static RoutedCommand RemoveSourceObject
		{
			get { return _removeSourceObject; }
		}

		#endregion

		#region Private Data Members

		/// <summary>
		/// Recached on every DataContextChanged. It is null when the context is not a
		/// SyncDataContext, and the add command reads the source connection from it.
		/// </summary>
		private SyncDataContext _data;

		#endregion

		#region Constructors

		public ReferenceValueConfigurationSourceDialog()
		{
			this.InitializeComponent();

			DataContextChanged += (sender, e) =>
			{
				this._data = this.DataContext as SyncDataContext;
			};

			this.CommandBindings.Add(new CommandBinding(AddSourceObject, ExecuteAddSourceObject));
			// Only Remove has a CanExecute handler, so it is available only while a list item is
			// selected; Add is always available.
			this.CommandBindings.Add(new CommandBinding(RemoveSourceObject, ExecuteRemoveSourceObject, CanExecuteRemoveSourceObject));

			// Load up the combobox items
			this.SourceIgnoreOptions = new Dictionary<string, int>()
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

			// Turns the two stored flags into a combo index. AttributeRule must already be set,
			// because its options are dereferenced here.
			SelectCombo(this.comboUseSourceIgnoreList, this.AttributeRule.ReferencesSyncOptions.IgnoredSourceTypesEnabled, this.AttributeRule.ReferencesSyncOptions.InvertIgnoredSourceTypes);
		}

		#endregion

		#region Handlers

		private void CanExecuteRemoveSourceObject(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = (this.SourceObjectList.SelectedItem == null) ? false : true;
		}
		//******************************************************************

		private void ExecuteRemoveSourceObject(object sender, ExecutedRoutedEventArgs e)
		{
			// e.Parameter carries the type name to remove. Only a Yes answer changes the rule, and
			// any other result leaves the list as it was.
			if (QCMessageBox.Show(string.Format("Are you sure you want to remove the '{0}' item from the list?", e.Parameter), string.Format("Remove '{0}' from the list?", e.Parameter), InformationWindowType.YesNo) == true)
			{
				this.AttributeRule.ReferencesSyncOptions.IgnoredSourceTypes.Remove((string)e.Parameter);
				// Refreshing the default view makes the bound list re-read the collection after
				// the removal.
				CollectionViewSource.GetDefaultView(this.SourceObjectList.ItemsSource).Refresh();
			}
			else
			{
				return;
			}
		}
		//******************************************************************

		private void ExecuteAddSourceObject(object sender, ExecutedRoutedEventArgs e)
		{
			ClassSelectionDialog dialog = new ClassSelectionDialog();
			// The icon and the selectable classes both come from the source connection, so only
			// source schema classes can be picked.
			dialog.PageIcon = this._data.SourceConnectionData.ConnectorIcon;

			var dialogVm = new BasicControls.ViewModels.ClassSelectionDialogViewModel(this._data.SourceConnectionData.ConnectorSchemaClasses);

			if (CommonDialog.ShowDialog(dialog, dialogVm) == true)
			{
				// The chosen class's Name is appended as returned; this method does not look for
				// an existing entry first.
				this.AttributeRule.ReferencesSyncOptions.IgnoredSourceTypes.Add(dialogVm.SelectedClass.Name);
				CollectionViewSource.GetDefaultView(this.SourceObjectList.ItemsSource).Refresh();
			}
			else
			{
				return;
			}

		}

		private void comboUseSourceIgnoreList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Without a rule there is nothing to write to, so the change is ignored and no
			// notification is raised.
			if (this.AttributeRule == null)
			{
				return;
			}

			KeyValuePair<string, int> selectedItem = (KeyValuePair<string, int>)this.comboUseSourceIgnoreList.SelectedItem;

			switch (selectedItem.Value)
			{
				case (0):
					{
						// Mode 0 only clears the enabled flag. InvertIgnoredSourceTypes keeps its
						// previous value, which SelectCombo disregards while the flag is off.
						this.AttributeRule.ReferencesSyncOptions.IgnoredSourceTypesEnabled = false;
						break;
					}

				case (1):
					{
						this.AttributeRule.ReferencesSyncOptions.IgnoredSourceTypesEnabled = true;
						this.AttributeRule.ReferencesSyncOptions.InvertIgnoredSourceTypes = false;
						break;
					}

				case(2):
					{
						// Mode 2 sets both flags true, the inverted list, which matches the
						// entry's text about processing only the listed types.
						this.AttributeRule.ReferencesSyncOptions.IgnoredSourceTypesEnabled = true;
						this.AttributeRule.ReferencesSyncOptions.InvertIgnoredSourceTypes = true;
						break;
					}
			}

			// Notify that the enabled state of the source object list should be updated
			this.Notify("IsSourceListEnabled");
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Reverses the selection handler. Disabled gives index 0 whatever the direction, enabled
		/// with direction false gives 1, and enabled with direction true gives 2. For example,
		/// isEnabled true and direction false selects index 1, the ignore mode.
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
			// Any index other than 0, including -1 for no selection, needs at least one list item.
			// For example, mode 1 with an empty list shows a warning and returns false.
			if(this.comboUseSourceIgnoreList.SelectedIndex != 0 && this.SourceObjectList.Items.Count == 0)
			{
				QCMessageBox.Show("You must add at least one object type to the list.", "No object types added", InformationWindowType.Warn);
				return false;
			}

			return true;
		}

		#endregion
	}
}
