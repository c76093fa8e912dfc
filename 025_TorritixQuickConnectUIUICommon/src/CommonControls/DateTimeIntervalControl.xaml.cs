/*
 * Code-behind for a user control derived from AdvancedUserControl; its constructor only loads the
 * control's XAML markup.
 */
namespace Torritix.QuickConnect.UI.UICommon.CommonControls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    using Torritix.QuickConnect.UnifiedConnectorModel.UI;

    using Button = System.Windows.Controls.Button;
    using TextBox = System.Windows.Controls.TextBox;
    using ListBox = System.Windows.Controls.ListBox;
    using DatePicker = System.Windows.Controls.DatePicker;

    /// <summary>
    /// Interaction logic for DateTimeIntervalControl.xaml
    /// </summary>
    public partial class DateTimeIntervalControl : AdvancedUserControl
    {

        public DateTimeIntervalControl()
        {
            // Builds the element tree from the XAML, so named elements declared there exist only
            // after this call returns.
            InitializeComponent();
        }
    }
}
