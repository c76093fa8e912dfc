/*
 * Code-behind for a NavigationPage subclass; it adds nothing beyond a constructor that loads its
 * XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

using Torritix.QuickConnect.UI.UICommon.Wizard;

namespace Torritix.QuickConnect.UI.Tabs.MappingTab
{
    /// <summary>
    /// Interaction logic for MappingPairsByConnectionPage.xaml
    /// </summary>
    public partial class MappingPairsByConnectionPage : NavigationPage
    {
        public MappingPairsByConnectionPage()
        {
            // Must run before any code uses the named XAML elements.
            InitializeComponent();
        }
    }
}
