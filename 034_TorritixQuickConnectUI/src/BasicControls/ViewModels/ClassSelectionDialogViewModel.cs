/*
 * Shows a filterable, name-sorted list of class schemas and closes its dialog once a class is
 * chosen. The constructor copies the full collection into CurrentClasses and puts an ascending
 * name sort on that collection's default view. Setting Filter clears CurrentClasses and hands
 * pages of matching classes from AllClasses to _searchEnumerator, with ProcessItems as the handler
 * that appends each page. Both SelectItemCommand and the ExecutedApplyItem routed handler set the
 * hosting window's DialogResult, and each does so only when SelectedClass is not null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.ServiceModel.Internal;
using System.Windows.Input;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using System.Collections.ObjectModel;

namespace Torritix.QuickConnect.UI.BasicControls.ViewModels
{
    public class ClassSelectionDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Receives each new filter's page iterator together with ProcessItems as the handler for
        /// its pages.
        /// </summary>
        public readonly BackgroundEnumerator<IList<ClassSchemaDefinition>> _searchEnumerator;
        private ICommand _selectItemCommand;
        private string _filter;
        private ClassSchemaDefinition _selectedClass;

        private ClassSchemaCollection _allClasses = new ClassSchemaCollection();
        private ObservableCollection<ClassSchemaDefinition> _currentClasses = new ObservableCollection<ClassSchemaDefinition>();

        public ICommand SelectItemCommand
        {
            get
            {
                // Created on first read and reused afterwards, so every binding sees the same
                // command instance.
                if (null == _selectItemCommand)
                {
                    Action<object> action = SaveAndExit;
                    _selectItemCommand = new DelegateCommand<object>(action);
                }
                return _selectItemCommand;
            }
        }

        public String Filter
        {
            get { return _filter; }
            set
            {
                // Assigning the same text again does not restart filtering.
                if (_filter != value)
                {
                    _filter = value;
                    DoFilter(value);
                }
            }
        }

        public ClassSchemaCollection AllClasses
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

        public ClassSelectionDialogViewModel(ClassSchemaCollection allClasses)
        {
            AllClasses = allClasses;
            CurrentClasses = new ObservableCollection<ClassSchemaDefinition>(allClasses);
            _searchEnumerator = new BackgroundEnumerator<IList<ClassSchemaDefinition>>();
            InitializeSort();
        }

        private void InitializeSort()
        {
            // The sort is set on the default view, not in the collection, so pages appended later
            // by ProcessItems still show in name order. DoFilter clears this same instance instead
            // of replacing it, which keeps the view and its sort.
            var view = System.Windows.Data.CollectionViewSource.GetDefaultView(CurrentClasses) as System.Windows.Data.ListCollectionView;
            view.CustomSort = SchemaObjectComparer.ByNameAscending;
        }

        public void DoFilter(String newFilter)
        {
            // The list empties at once, and matches reappear only as pages arrive.
            _currentClasses.Clear();
            _searchEnumerator.StartEnumerate(EnumerateItems(_allClasses, newFilter), ProcessItems);
        }

        private void SaveAndExit(Object sender)
        {
            // With nothing selected the command does nothing and the dialog stays open.
            if (null != SelectedClass)
            {
                // The command parameter is used to find the window that contains it. Setting
                // DialogResult on a window opened with ShowDialog closes that window.
                DependencyObject dependancyObject = sender as DependencyObject;
                Window parentWindow = Window.GetWindow(dependancyObject);
                parentWindow.DialogResult = true;
            }
        }

        public void ExecutedApplyItem(object sender, ExecutedRoutedEventArgs e)
        {
            if (null != SelectedClass)
            {
                // The dialog content's logical parent is cast to CommonDialog, and that window's
                // result is set.
                CommonDialog parentWindow = ((sender as ClassSelectionDialog).Parent as CommonDialog);
                parentWindow.DialogResult = true;
            }
        }

        private IEnumerable<IList<ClassSchemaDefinition>> EnumerateItems(ClassSchemaCollection classes, String filter)
        {
            // Matches are collected in pages of ten. For example, 23 matches yield lists of 10, 10
            // and 3, while exactly 20 matches yield 10, 10 and then an empty list from the final
            // yield.
            int pageSize = 10;
            int index = 0;

            List<ClassSchemaDefinition> res = new List<ClassSchemaDefinition>();

            foreach (ClassSchemaDefinition schema in classes)
            {
                // A class matches when the filter text occurs anywhere in its display name or its
                // name, ignoring case. An empty filter matches every class.
                if (schema.DisplayName.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0 ||
                        schema.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    index++;
                    res.Add(schema);
                    if (index % pageSize == 0)
                    {
                        yield return res;
                        // A new list is started instead of clearing the old one, because the page
                        // just yielded is still held by the consumer.
                        res = new List<ClassSchemaDefinition>();
                    }
                }
            }
            yield return res;
        }

        private void ProcessItems(IList<ClassSchemaDefinition> foundClasses)
        {
            foreach (ClassSchemaDefinition c in foundClasses)
                _currentClasses.Add(c);
        }
    }
}
