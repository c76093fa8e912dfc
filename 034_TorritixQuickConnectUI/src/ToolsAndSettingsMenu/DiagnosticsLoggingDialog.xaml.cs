/*
 * Code-behind for a dialog page whose constructor only loads its XAML-defined content; it adds no
 * behaviour of its own to DialogPage.
 */
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.ToolsAndSettingsMenu.ViewModels;

namespace Torritix.QuickConnect.UI.ToolsAndSettingsMenu
{
	/// <summary>
	/// Interaction logic for DiagnosticsLoggingDialog.xaml
	/// </summary>
	public partial class DiagnosticsLoggingDialog : DialogPage
	{
		public DiagnosticsLoggingDialog()
		{
			this.InitializeComponent();
		}
	}
}
