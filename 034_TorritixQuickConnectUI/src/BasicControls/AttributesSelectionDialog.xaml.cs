/*
 * Code-behind for a dialog page that lists attributes. Once the page is loaded, it takes its view
 * model from DataContext, sorts the list by display name, and stops that view model when the host
 * window closes. Column header clicks re-sort the list through a helper, and the select command
 * accepts the dialog.
 */
namespace Torritix.QuickConnect.UI.BasicControls
{
    using System.Windows;
    using Torritix.QuickConnect.UI.BasicControls.ViewModels;
    using Torritix.QuickConnect.UI.UICommon;
    using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for AttributesSelectionDialog.xaml
    /// </summary>
    public partial class AttributesSelectionDialog : DialogPage
    {
        private ICommand _selectItemCommand;
        private ColumnsSortHelper _columnsSortHelper;
        private AttributesSelectionDialogViewModel _vm;

        public AttributesSelectionDialog()
        {
            InitializeComponent();
            Loaded += (sender, e) =>
                {
                    // DataContext is read here rather than in the constructor. Any other type
                    // leaves _vm null, which skips both the initial sort and the ManualStop call
                    // on close.
                    _vm = DataContext as AttributesSelectionDialogViewModel;
                    if (_vm != null)
                    {
                        SetInitialSort();
                    }

                    Window.GetWindow(this).Closing += (s, args) =>
                        {
                            if (_vm != null)
                            {
                                _vm.ManualStop();
                            }
                        };
                };

            _columnsSortHelper = new ColumnsSortHelper(this.listAttributes);
        }

        private void SetInitialSort()
        {
            ListCollectionView cvElz =
                System.Windows.Data.CollectionViewSource.GetDefaultView(this.listAttributes.ItemsSource) as ListCollectionView;

            // DeferRefresh holds off the view's re-sort until the using block ends, so setting
            // CustomSort costs one refresh.
            using (cvElz.DeferRefresh())
            {
                cvElz.CustomSort = SchemaObjectComparer.ByDisplayNameAscending;
            }
        }

        public ICommand SelectItemCommand
        {
            get
            {
                if (_selectItemCommand == null)
                {
                    // Created on first access and cached. The command parameter is ignored.
                    _selectItemCommand = new DelegateCommand<object>(o => this.SaveAndExit());
                }
                return _selectItemCommand;
            }
        }

        private void HeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            _columnsSortHelper.HeaderClickedHandler(sender, e);
        }

        private void SaveAndExit()
        {
            // Setting DialogResult to true closes the host window, which runs the Closing handler
            // attached on load.
            System.Windows.Window.GetWindow(this).DialogResult = true;
        }
    }
}
