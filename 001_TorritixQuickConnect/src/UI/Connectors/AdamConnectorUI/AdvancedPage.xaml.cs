/*
 * Advanced property page whose content is driven by an AdvancedPageViewModel.
 */
using System.Windows;
using Torritix.QuickConnect.QCForActiveDirectory.CommonControls;
using Torritix.QuickConnect.UI.Connectors.AdamConnectorUI.ViewModels;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.Connectors.AdamConnectorUI
{
    /// <summary>
    /// Interaction logic for AdvancedPage.xaml
    /// </summary>
    public partial class AdvancedPage : ConnectorPage
    {
        LDAPFilterValidationRule _ldapFilterValidationRule = new LDAPFilterValidationRule();

        public AdvancedPage()
        {
            InitializeComponent();
            // The view model is created on Loaded, using whatever ConnectionParameters and
            // ConnectorProxy hold at that moment.
            this.Loaded += (a,b) => this.DataContext = new AdvancedPageViewModel(ConnectionParameters, ConnectorProxy);
        }
    }
}
