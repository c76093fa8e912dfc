/*
 * Code-behind for a dialog page that loads its XAML content and extends validation. Once the base
 * DialogPage checks pass, it hands the page's DiagnosticsLoggingDialogViewModel to the wizard
 * Utils helper to save service configuration info. The dialog counts as valid only if that save
 * returns true.
 */
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Pages;
using Torritix.QuickConnect.UI.ToolsAndSettingsMenu.ViewModels;

namespace Torritix.QuickConnect.UI.ToolsAndSettingsMenu
{
    using Torritix.QuickConnect.UI.ViewModels;
    using Utils = Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Pages.Utils;

	/// <summary>
	/// Interaction logic for ServiceConfigurationDialog.xaml
	/// </summary>
	public partial class ServiceConfigurationDialog : DialogPage
	{
        public ServiceConfigurationDialog() {
            this.InitializeComponent();
        }

        public override bool Validate() {
            // Base validation runs first, so nothing is saved when it fails.
            if (!base.Validate())
                return false;

            // save the service configuration info
            return Utils.ExecuteViewModelAction<DiagnosticsLoggingDialogViewModel, bool>(this, (DiagnosticsLoggingDialogViewModel vm) => vm.SaveServiceConfigurationInfo());
        }
	}
}
