/*
 * Code-behind for the advanced page; when the page loads, it sets its DataContext to a view model
 * over the page's connection parameters and connector proxy, which handles the filter editing.
 */
namespace Torritix.QuickConnect.UI.Connectors.ADConnectorUI {
    using Torritix.QuickConnect.UI.Connectors.ADConnectorUI.ViewModels;
    using QCForActiveDirectory.CommonControls;
    using System.Windows;
    using System.Windows.Controls;
    using UnifiedConnectorModel.UI;

    ///<summary>
    ///Interaction logic for AdvancedPage.xaml
    ///</summary>
    public partial class AdvancedPage {
        LDAPFilterValidationRule _validationRule = new LDAPFilterValidationRule();

        public AdvancedPage() {
            this.InitializeComponent();

            this.Loaded += (a, b) => {
                this.DataContext = new AdvancedPageViewModel(this.ConnectionParameters, ConnectorProxy);
            };
        }
    }
}
