/*
 * Hosts a navigation pane user control whose content is defined in its XAML; the constructor only
 * loads that markup.
 */
using System.Windows;
using System.Windows.Controls;


namespace Torritix.QuickConnect.UI.UICommon.CommonControls
{
    /// <summary>
    /// Interaction logic for NavigationPane.xaml
    /// </summary>
    public partial class NavigationPane : UserControl
    {

        public NavigationPane()
        {
            InitializeComponent();
        }
    }
}
