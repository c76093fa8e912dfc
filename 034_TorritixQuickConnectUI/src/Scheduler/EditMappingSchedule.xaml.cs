/*
 * A dialog page whose layout comes entirely from its XAML markup, adding no logic beyond
 * DialogPage.
 */
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.UI.UICommon;

namespace Torritix.QuickConnect.UI.Scheduler
{
    /// <summary>
    /// Interaction logic for EditMappingSchedule.xaml
    /// </summary>
    public partial class EditMappingSchedule : DialogPage
    {
        public EditMappingSchedule()
        {
            // Loads the XAML markup; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
