/*
 * Shows a filterable list of class schema definitions and lets the user accept one. The
 * constructor fills CurrentClasses with every class. Each change to Filter clears that list and
 * hands the EnumerateItems pages to _searchEnumerator, with ProcessItems as the handler that
 * appends each page. Both SaveAndExit and ExecutedApplyItem set the dialog result to true only
 * when SelectedClass is set.
 */
using System.Windows;
using System.Windows.Input;
using Torritix.QuickConnect.UI.UICommon;
using System.Collections.Generic;
using Torritix.QuickConnect.Connectors.RalveLia;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using System;
using System.Collections.ObjectModel;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.Connectors.TelveDex.ViewModels
{
	public class ClassSelectionDialogViewModel : ViewModelBase
	{
		private ICommand _selectItemCommand;
		private IList<ClassSchemaDefinition> _allClasses = new List<ClassSchemaDefinition>();
		private ObservableCollection<ClassSchemaDefinition> _currentClasses = new ObservableCollection<ClassSchemaDefinition>();
		/// <summary>
		/// Created once in the constructor and reused by every filter run.
		/// </summary>
		public readonly BackgroundEnumerator<IList<ClassSchemaDefinition>> _searchEnumerator;
		private string _filter;

		public ClassSelectionDialogViewModel( IList<ClassSchemaDefinition> allClasses )
		{
			AllClasses = allClasses;
			// Starts with every class so the list is full before any filter is entered.
			CurrentClasses = new ObservableCollection<ClassSchemaDefinition>( allClasses );
			_searchEnumerator = new BackgroundEnumerator<IList<ClassSchemaDefinition>>();
		}

		public ICommand SelectItemCommand
		{
			get
			{
				// Created on first read and then reused, so bindings share one command instance.
				if ( _selectItemCommand == null )
				{
					this._selectItemCommand = new DelegateCommand<object>( SaveAndExit );
				}
				return this._selectItemCommand;
			}
		}

		public string Filter
		{
			get { return _filter; }
			set
			{
				// An unchanged value returns early, so the search is not restarted.
				if ( _filter == value ) return;
				_filter = value;
				DoFilter( value );
			}
		}

		public void DoFilter( string newFilter )
		{
			// Cleared first so matches from the previous filter do not mix with the new pages.
			_currentClasses.Clear();
			_searchEnumerator.StartEnumerate( EnumerateItems( _allClasses,newFilter ), ProcessItems );
		}

		void SaveAndExit(object sender)
		{
			if ( SelectedClass == null )
				return;
			DependencyObject senderObject = sender as DependencyObject;
			Window senderWindow = Window.GetWindow( senderObject );
			// Setting DialogResult to true closes a window shown with ShowDialog and reports
			// acceptance.
			senderWindow.DialogResult = true;
		}

		public void ExecutedApplyItem( object sender, ExecutedRoutedEventArgs e )
		{
			if ( SelectedClass == null )
				return;
			// Expects the sender to be a ClassSelectionDialog placed directly inside a
			// CommonDialog.
			CommonDialog dlg = ( sender as ClassSelectionDialog ).Parent as CommonDialog;
			dlg.DialogResult = true;

		}
		
		/// <summary>
		/// This Enumerates the classes and matches the displayname OR the name of the class with the supplied filter.
		/// It yields the matching classes in pages of ten.
		/// </summary>
		/// <param name="classes">The classes to search.</param>
		/// <param name="filter">The text to look for.</param>
		/// <returns>The pages of matching classes.</returns>
		IEnumerable<IList<ClassSchemaDefinition>> EnumerateItems( IList<ClassSchemaDefinition> classes,string filter )
		{
			int pageSize = 10;

			int index = 0;
			IList<ClassSchemaDefinition> res = new List<ClassSchemaDefinition>();
			foreach ( var schema in classes )
			{
				if ( schema.DisplayName.IndexOf(filter,StringComparison.OrdinalIgnoreCase) >= 0||schema.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
				{
					index ++;
					res.Add( schema );
					// A page is yielded after every tenth match, so 23 matches give pages of 10,
					// 10 and 3, and exactly 20 matches end with an empty page.
					if ( ( index % pageSize ) == 0 )
					{
						yield return res;
						res = new List<ClassSchemaDefinition>();
					}
				}
			}
			yield return res;
		}
		
		void ProcessItems( IList<ClassSchemaDefinition> foundClasses )
		{
			foreach ( var item in foundClasses )
			{
				_currentClasses.Add( item );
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
		public ClassSchemaDefinition SelectedClass { get; set; }
	
	}
}
