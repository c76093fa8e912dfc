/*
 * Code-behind for the main connection page. On load it builds a parameter helper over the page's
 * connection parameters and checks the bind option radio matching the stored value; from then on
 * radio and password changes write straight into those parameters. Validate runs a test connection
 * with them.
 */
namespace Torritix.QuickConnect.UI.Connectors.ADConnectorUI {
    using Torritix.QuickConnect.Connectors.AdConnector;
    using System.Windows;
    using System.Windows.Controls;
    using UnifiedConnectorModel;
    using UnifiedConnectorModel.UI;
    
    /// <summary>
    /// Interaction logic for AdMainPage.xaml
    /// </summary>
    public partial class AdMainPage {
        private AdConnectionInfoHelper _parameters;

        public AdConnectionInfoHelper Parameters {
            get { return _parameters; }
            set {
                _parameters = value;
                Notify("Parameters");
            }
        }

        public AdMainPage() {
            InitializeComponent();
            // Runs on every Loaded event; the helper only adds missing keys, so a second load
            // keeps values already entered.
            Loaded += (o, e) => {
                Parameters = new AdConnectionInfoHelper(ConnectionParameters);
                // The bind option radios carry their AdBindOptions name in Tag.
                foreach (var radio in new[] { radDomain, radDomainController, radForest }) {
                    // Checking a radio raises radBindOption_Checked, which writes the same option
                    // back.
                    radio.IsChecked = (string)radio.Tag == Parameters.BindOptions.ToString();
                }
            };
            boxPassword.PasswordChanged += (o, e) => { _parameters.Password = boxPassword.Password; };
        }

        private void radBindOption_Checked(object sender, RoutedEventArgs e) {
            // Also raised by InitializeComponent, before the page has its parameters.
            if (_parameters != null) {
                _parameters.BindOptions = (AdBindOptions)System.Enum.Parse(typeof(AdBindOptions), (string)((FrameworkElement)sender).Tag);
            }
        }

        private bool CheckParameters() {
            bool pass = false;

            return !pass;
        }

        public override bool Validate() {
            if (this.CheckParameters()) {
                // TestConnect runs against ConnectionParameters, the same collection the helper
                // edits.
                return TestConnect(this.ConnectorProxy, this.ConnectionParameters, false);
            } else {
                return false;
            }
        }
    }
}
