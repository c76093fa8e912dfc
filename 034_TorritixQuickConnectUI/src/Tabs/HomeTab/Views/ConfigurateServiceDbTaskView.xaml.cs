/*
 * Code-behind that only loads the task view's XAML layout through InitializeComponent; it adds no
 * logic of its own.
 */
using System.Windows.Controls;

namespace Torritix.QuickConnect.UI.Tabs.HomeTab.Views
{
    /// <summary>
    /// Interaction logic for ConfigurateServiceDbTaskView.xaml
    /// </summary>
    public partial class ConfigurateServiceDbTaskView : UserControl
    {
        public ConfigurateServiceDbTaskView()
        {
            InitializeComponent();
        }
    }
}
