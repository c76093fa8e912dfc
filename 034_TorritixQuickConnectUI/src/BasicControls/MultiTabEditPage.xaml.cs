/*
 * Validates a multi-tab edit page by checking each tab's page before the view model's own checks,
 * so that a failing tab is selected and shown.
 */
namespace Torritix.QuickConnect.UI.BasicControls
{
    using System.Windows;
    using System.Windows.Controls;

    using Torritix.QuickConnect.UI.BasicControls.ViewModels;
    using Torritix.QuickConnect.UnifiedConnectorModel.UI;

    public partial class MultiTabEditPage
    {
        internal MultiTabEditPage()
        {
            this.InitializeComponent();
        }

        public override bool Validate()
        {
            var model = this.DataContext as MultiTabEditPageViewModel;

            foreach (var page in model.TabPages.Values)
            {
                if (!page.Validate())
                {
                    // If validation fails on any tab, switch to that tab's page and fail validation
                    model.SelectedTabPage = page;
                    return false;
                }
            }

            // This is reached only when every tab passed, so the model's own checks run last and
            // tab errors are reported first.
            return model.Validate();
        }
    }
}
