/*
 * A wizard page for choosing a connection extension, which hands validation to its bound view
 * model.
 */
namespace Torritix.QuickConnect.UI.Tabs.ConnectionsTab.AddConnectionExtensionWizard
{
    using Torritix.QuickConnect.UI.Tabs.ConnectionsTab.AddConnectionExtensionWizard.ViewModels;
    using Torritix.QuickConnect.UI.UICommon.Wizard;

    public partial class Page1_ChooseExtension : WizardPage
    {
        public Page1_ChooseExtension()
        {
            this.InitializeComponent();
        }

        public override bool Validate()
        {
            // If the DataContext is missing or of another type, the result is null, and comparing
            // it with true fails validation.
            return (this.DataContext as Page1_ChooseExtensionViewModel)?.Validate() == true;
        }
    }
}
