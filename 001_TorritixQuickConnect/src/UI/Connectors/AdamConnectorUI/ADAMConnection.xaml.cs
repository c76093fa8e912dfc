/*
 * WPF wizard page that edits ADAM connection settings through an AdamWrapper built over the page's
 * ConnectionParameters when the page loads. The page's readiness comes from binding DataReady to
 * the wrapper's Configured flag. The password box is not data-bound, so it is synced by hand in
 * both directions.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.Connectors.AdamConnector;
using System;

namespace Torritix.QuickConnect.UI.Connectors.AdamConnectorUI
{
    /// <summary>
    /// Interaction logic for ADAMConnection.xaml
    /// </summary>
    public partial class ADAMConnection : ConnectorPage
    {
        public static readonly DependencyProperty AdamWrapperProperty = DependencyProperty.Register("AdamProxy", typeof(AdamWrapper), typeof(ADAMConnection));
        public AdamWrapper AdamWrapper
        {
            get { return (AdamWrapper)GetValue(AdamWrapperProperty); }
            set { SetValue(AdamWrapperProperty, value); }
        }

        public ADAMConnection()
        {
            InitializeComponent();
            this.Loaded += ADAMConnection_Loaded;
            // Copies the typed password into the wrapper; the equality check skips the write when
            // the box was just filled from the wrapper in the Loaded handler.
            this.boxPassword.PasswordChanged += (sender, e) =>
            {
                if (!String.Equals(this.AdamWrapper.Password, this.boxPassword.Password))
                {
                    this.AdamWrapper.Password = this.boxPassword.Password;
                }
            };
        }

        void ADAMConnection_Loaded(object sender, RoutedEventArgs e)
        {
            // This must come before boxPassword.Password is assigned below, because that
            // assignment raises PasswordChanged, whose handler reads AdamWrapper.
            AdamWrapper = new AdamWrapper(new AdamConnectionInfoHelper(ConnectionParameters));

            Binding canFinishBinding = new Binding("Configured");
            canFinishBinding.Source = AdamWrapper;
            canFinishBinding.Mode = BindingMode.OneWay;

            // The binding is one-way, so DataReady follows Configured each time the wrapper
            // announces it, and never the reverse.
            SetBinding(DataReadyProperty, canFinishBinding);
            boxPassword.Password = AdamWrapper.Password;
            DataContext = AdamWrapper;
        }

        public override bool Validate()
        {
            try
            {
                // Tries a real connection with the current parameters; any exception becomes a
                // message box and a false result.
                ConnectorProxy.Connect(ConnectionParameters);
                return true;
            }
            catch (Exception ex)
            {
                QCMessageBox.Show(ex.Message, "Connection failed");
                return false;
            }
        }

        private void btnOptions_Click(object sender, RoutedEventArgs e)
        {
            // The dialog gets this page's own wrapper, so its changes go into the same parameter
            // collection.
            CommonDialog.ShowDialog(new ADAMConnectionProperties { AdamWrapper = this.AdamWrapper }, null);
        }

        public override bool TestConnectionCommand_CanExecuted()
        {
            return txtServer.Text.Length > 0 && txtPort.Text.Length > 0;
        }
    }
}
