/*
 * Backs a dialog that lets the user pick one class schema definition from a list narrowed by a
 * text filter. Changing Filter clears the shown collection and starts a background enumeration
 * over the matches in pages of ten. ProcessItems appends each page as it arrives, while the
 * default collection view keeps the shown items sorted by name. The dialog closes with a true
 * result only when a class is selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.QCForActiveDirectory.CommonControls.ViewModels
{
	public class ClassSelectionDialogViewModel : ViewModelBase
	{
		#region Private Fields
		private ICommand _selectItemCommand;

		/// <summary>
		/// Delivers each page produced by EnumerateItems to ProcessItems.
		/// </summary>
		public readonly BackgroundEnumerator<IList<ClassSchemaDefinition>> _searchEnumerator;

		private IList<ClassSchemaDefinition> _allClasses = new List<ClassSchemaDefinition>();
		private ObservableCollection<ClassSchemaDefinition> _currentClasses = new ObservableCollection<ClassSchemaDefinition>();

		private string _filter;
		private ClassSchemaDefinition _selectedClass;
		#endregion

		#region Public Properties
		public ICommand SelectItemCommand
		{
			get
			{
				if (_selectItemCommand == null)
				{
					_selectItemCommand = new DelegateCommand<object>(this.SaveAndExit);
				}
				return _selectItemCommand;
			}
		}

		public string Filter
		{
			get { return _filter; }
			set
			{
				// Repeating the same filter starts no new search.
				if (_filter != value)
				{
					_filter = value;
					this.DoFilter(value);
				}
			}
		}
		public IList<ClassSchemaDefinition> AllClasses
		{
			get { return _allClasses; }
			set { _allClasses = value; }
		}
		
		public ObservableCollection<ClassSchemaDefinition> CurrentClasses
		{
			get { return _currentClasses; }
			set { _currentClasses = value; }
		}

		public ClassSchemaDefinition SelectedClass
		{
			get { return _selectedClass; }
			set { _selectedClass = value; }
		}
		#endregion

		public ClassSelectionDialogViewModel(IList<ClassSchemaDefinition> allClasses)
		{
			this.AllClasses = allClasses;
			// Copies the full list so that every class shows before any filter is typed.
			this.CurrentClasses = new ObservableCollection<ClassSchemaDefinition>(allClasses);
			this._searchEnumerator = new BackgroundEnumerator<IList<ClassSchemaDefinition>>();

			this.InitializeSort();
		}

		private void InitializeSort()
		{
			// The sort is attached to the default view of this particular collection, so a
			// collection later assigned through the CurrentClasses setter would not carry it.
			ListCollectionView view = CollectionViewSource.GetDefaultView(CurrentClasses) as ListCollectionView;
			view.CustomSort = SchemaObjectComparer.ByNameAscending;
		}


		public void DoFilter(string newFilter)
		{
			// Clearing first means the new filter's pages replace the old results instead of
			// adding to them.
			this._currentClasses.Clear();
			this._searchEnumerator.StartEnumerate(EnumerateItems(_allClasses, newFilter), ProcessItems);
		}

		#region Command implementations
		/// <summary>
		/// Does nothing when no class is selected. Otherwise it finds the window that holds the
		/// sender element and closes it with a true result.
		/// </summary>
		private void SaveAndExit(object sender)
		{
			if (this.SelectedClass != null)
			{
				DependencyObject obj = sender as DependencyObject;
				Window window = Window.GetWindow(obj);
				window.DialogResult = true;
			}
		}

		/// <summary>
		/// Expects the sender to be a ClassSelectionDialog hosted directly in a CommonDialog.
		/// </summary>
		public void ExecutedApplyItem(object sender, ExecutedRoutedEventArgs e)
		{
			if (this.SelectedClass != null)
			{
				CommonDialog dialog = (sender as ClassSelectionDialog).Parent as CommonDialog;
				dialog.DialogResult = true;
			}
		}
		#endregion

		#region Enumerating slice of sorted items
		/// <summary>
		/// Lazily yields the classes whose DisplayName or Name contains the filter, ignoring case,
		/// in pages of ten. For example, 23 matches give pages of 10, 10 and 3; exactly 20 matches
		/// give 10, 10 and then an empty page; no matches give a single empty page.
		/// </summary>
		private IEnumerable<IList<ClassSchemaDefinition>> EnumerateItems(IList<ClassSchemaDefinition> classes, string filter)
		{
			int pageSize = 10;
			int index = 0;
			IList<ClassSchemaDefinition> res = new List<ClassSchemaDefinition>();
			foreach (var schema in classes)
			{
				if (schema.DisplayName.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0||
					schema.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
				{
					index++;
					res.Add(schema);
					if (index % pageSize == 0)
					{
						yield return res;
						// Each page handed out is a fresh list, so later matches never change a
						// page that has already been delivered.
						res = new List<ClassSchemaDefinition>();
					}
				}
			}
			yield return res;
		}

		/// <summary>
		/// Items are appended in arrival order; the sort on the view puts them in name order for
		/// display.
		/// </summary>
		private void ProcessItems(IList<ClassSchemaDefinition> foundClasses)
		{
			foreach (var schema in foundClasses)
			{
				this._currentClasses.Add(schema);
			}
		}
		#endregion
	}
}
