/*
 * A NavigationPage subclass whose constructor only loads the markup from its paired XAML file.
 */
using System.Windows;
using System.Windows.Controls;

using Torritix.QuickConnect.UI.UICommon.Wizard;

namespace Torritix.QuickConnect.UI.Tabs.MappingTab
{
    /// <summary>
    /// Interaction logic for MappingTab.xaml
    /// </summary>
    public partial class MappingTab : NavigationPage
    {
        public MappingTab()
        {
            // Builds the element tree declared in the XAML.
            InitializeComponent();
        }
    }
}
