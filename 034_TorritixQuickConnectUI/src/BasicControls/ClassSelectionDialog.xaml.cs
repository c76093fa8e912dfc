/*
 * Code-behind for a dialog page whose class list can be sorted by clicking column headers. Sorting
 * is handed to a ColumnsSortHelper built on Loaded, but only when a DataContext is present; header
 * clicks are forwarded to that helper.
 */
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.BasicControls.ViewModels;

namespace Torritix.QuickConnect.UI.BasicControls
{
    /// <summary>
    /// Interaction logic for ClassSelectionDialog.xaml
    /// </summary>
    public partial class ClassSelectionDialog : DialogPage
    {
        private ColumnsSortHelper _columnsSortHelper;

        public ClassSelectionDialog()
        {
            InitializeComponent();
            // Loaded can fire more than once, and each time it builds a new helper that replaces
            // the previous one.
            Loaded += (sender,e) =>
            {
                if(DataContext != null)
                {
                    _columnsSortHelper = new ColumnsSortHelper(listClasses);
                }
            };
        }

        private void HeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            // A header click before the helper exists, with no DataContext at load, is ignored.
            if (_columnsSortHelper != null)
            {
                _columnsSortHelper.HeaderClickedHandler(sender, e);
            }
        }
    }
}
