/*
 * Code-behind for a WPF dialog page whose constructor only builds the layout from its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using Torritix.QuickConnect.UI.UICommon;

namespace Torritix.QuickConnect.UI.ToolsAndSettingsMenu
{
    public partial class MailConfigurationsDialog : DialogPage
    {
        public MailConfigurationsDialog()
        {
            // Named XAML controls exist only after this call, so any code that uses them must
            // follow it.
            InitializeComponent();
        }
    }
}
