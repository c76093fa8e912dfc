/*
 * Hosts a progress bar user control whose look is defined in its XAML; the code-behind only loads
 * that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Torritix.QuickConnect.UI.UICommon.CommonControls
{
    /// <summary>
    /// Interaction logic for progressbar.xaml
    /// </summary>
    public partial class ProgressBar : UserControl
    {
        public ProgressBar()
        {
            InitializeComponent();
        }

        private void root_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

    }
}
