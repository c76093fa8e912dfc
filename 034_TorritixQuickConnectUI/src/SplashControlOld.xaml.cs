/*
 * Code-behind for a splash window whose constructor only calls InitializeComponent to build the
 * content declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Interaction logic for SplashControl.xaml
    /// </summary>
    public partial class SplashControlOld : System.Windows.Window
    {
        public SplashControlOld()
        {
            InitializeComponent();
        }
    }
}
