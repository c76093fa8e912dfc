/*
 * A TextBox that carries a WatermarkText string for its XAML to show, which defaults to "Not
 * specified" when nothing is set; the class only registers that property and loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Torritix.QuickConnect.UI.UICommon.CommonControls
{
    /// <summary>
    /// Interaction logic for WatermarkedTextBox.xaml
    /// </summary>
    public partial class WatermarkedTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkTextProperty =
            DependencyProperty.Register("WatermarkText", typeof(string),
            typeof(WatermarkedTextBox), new FrameworkPropertyMetadata("Not specified"));

        public string WatermarkText
        {
            get { return (string)GetValue(WatermarkTextProperty); }
            set { SetValue(WatermarkTextProperty, value); }
        }

        public WatermarkedTextBox()
        {
            InitializeComponent();
        }
    }
}
