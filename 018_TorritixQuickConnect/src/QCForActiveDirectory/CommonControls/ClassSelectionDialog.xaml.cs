/*
 * Code-behind for a class list dialog. Once it is loaded with a data context, it sorts the list's
 * default view by display name ascending and makes keyboard type-ahead search that property. It
 * marks the first column with an up arrow, then hands column header clicks to a ColumnsSortHelper,
 * which takes over sorting from there.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Diagnostics.CodeAnalysis;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.QCForActiveDirectory.CommonControls.Properties;

namespace Torritix.QuickConnect.QCForActiveDirectory.CommonControls
{
    /// <summary>
    /// Interaction logic for ClassSelectionDialog.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public partial class ClassSelectionDialog : DialogPage
    {
        ColumnsSortHelper _columnsSortHelper;

        public ClassSelectionDialog()
        {
            InitializeComponent();
            // The sort setup runs in Loaded, not in the constructor. When DataContext is null at
            // that point, the helper is never created and header clicks are ignored.
            Loaded += delegate(object sender, RoutedEventArgs e)
                {
                    if (DataContext != null)
                    {
                        String propertyToSort = "DisplayName";
                        ListCollectionView view = CollectionViewSource.GetDefaultView(listClasses.ItemsSource) as ListCollectionView;
                        view.CustomSort = SchemaObjectComparer.ByDisplayNameAscending;
                        TextSearch.SetTextPath(listClasses, propertyToSort);
                        (listClasses.View as GridView).Columns[0].HeaderTemplate = Application.Current.TryFindResource("HeaderTemplateArrowUp") as DataTemplate; 
                        _columnsSortHelper = new ColumnsSortHelper(listClasses);
                    }
                };
        }

        private void HeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            if (_columnsSortHelper != null)
            {
                _columnsSortHelper.HeaderClickedHandler(sender, e);
            }
        }
    }
}
