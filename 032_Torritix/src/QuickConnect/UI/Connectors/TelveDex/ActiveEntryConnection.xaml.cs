/*
 * Code-behind for a wizard page that edits database connection settings through a
 * ConnectionInfoHelper held in a dependency property for XAML binding. When the page loads it
 * builds the helper over ConnectionParameters, copies the password and auth mode into controls
 * that are set by hand, selects the stored database type and lays out the form for it. Type and
 * auth-mode changes write into the helper and re-enable the login fields. Validate and the test
 * button both run TryConnect, which checks required fields before calling ConnectorProxy.Connect.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Torritix.QuickConnect.Connectors.RalveLia;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.Connectors.TelveDex
{
    /// <summary>
    /// Interaction logic for ActiveEntryConnection.xaml
    /// </summary>
    public partial class ActiveEntryConnection
    {
        /// <summary>
        /// Registered so the XAML can bind to the helper's properties; it is null until the page
        /// has loaded.
        /// </summary>
        public static readonly DependencyProperty ParametersProperty =
            DependencyProperty.Register("Parameters", typeof(ConnectionInfoHelper),
            typeof(ActiveEntryConnection), new PropertyMetadata(null));

        ConnectionInfoHelper Parameters
        {
            get { return (ConnectionInfoHelper)GetValue(ParametersProperty); }
            set { SetValue(ParametersProperty, value); }
        }

        public ActiveEntryConnection()
        {
            InitializeComponent();
            // Parameters is built on Loaded rather than here, so handlers that can run earlier
            // check it for null.
            Loaded += ConnectionPageLoaded;
        }


        #region IConnectorPage logic

        /// <summary>
        /// Missing fields and connection failures are shown to the user and make the page report
        /// itself invalid.
        /// </summary>
        public override bool Validate()
        {
            return TryConnect();
        }

        #endregion

        private void ConnectionPageLoaded(object sender, RoutedEventArgs e)
        {
            // The helper fills defaults for missing keys, so the getters below have values to
            // show.
            Parameters = new ConnectionInfoHelper(ConnectionParameters);

            //pwd controls need to be handled separately, since they does not support binding
            txtDBPassword.Password = Parameters.DBPassword;
            // Sets the Windows radio from the helper and the SQL radio to its opposite; their
            // Checked handlers then run with Parameters already assigned and write the same mode
            // back.
            radioAuthSQL.IsChecked = !(radioAuthWindow.IsChecked = Parameters.UseIntegrationSecurity);

            // Selects the combo item whose Tag equals the stored type; if none matches, the
            // selection is left as it was.
            foreach (ComboBoxItem cbiDbType in cbxDatabaseType.Items)
            {
                if ((string)cbiDbType.Tag == Parameters.DBType)
                {
                    cbxDatabaseType.SelectedItem = cbiDbType;
                    break;
                }
            }
            // Called directly so the layout and login fields match the loaded type even when the
            // selection did not change; the handler ignores its arguments.
            CbxDatabaseTypeSelectionChanged(null, null);
        }

        private void TxtDbPasswordKeyUp(object sender, KeyEventArgs e)
        {
            //pwd control does not support binding, so need to do it in code behind
            Parameters.DBPassword = txtDBPassword.Password;
        }

        private void BtnTestConnectionClick(object sender, RoutedEventArgs e)
        {
            if (TryConnect())
            {
                QCMessageBox.Show(Strings.TestPassed, Strings.ConnectionTestSuccess, InformationWindowType.Information);
            }
        }

        private bool TryConnect()
        {
            var result = false;
            if (CheckParameters())
            {
                try
                {
                    // Any exception from the connect attempt is reported and leaves result false.
                    ConnectorProxy.Connect(ConnectionParameters);
                    result = true;
                }
                catch (Exception ex)
                {
                    QCMessageBox.Show(ex, Strings.CannotConnectToQI);
                }
            }
            return result;
        }

        private bool CheckParameters()
        {
            //Update parameters according to dialog selections
            Parameters.UseIntegrationSecurity = radioAuthWindow.IsChecked == true;

            // Oracle, whose auth radios are hidden, requires server, port, database and login
            // whatever the radios say; other types require server and database, and a login only
            // under SQL authentication. Example: MSSQL with Windows auth, server and database set
            // and login empty gives no error.
            bool fillError;
            if (Parameters.DBType == "Oracle")
            {
                fillError = String.IsNullOrEmpty(Parameters.DBServer) ||
                            String.IsNullOrEmpty(Parameters.DBPort) ||
                            String.IsNullOrEmpty(Parameters.DBDatabase) ||
                            String.IsNullOrEmpty(Parameters.DBUserName); 
            }
            else
            {
                fillError = String.IsNullOrEmpty(Parameters.DBServer) ||
                            String.IsNullOrEmpty(Parameters.DBDatabase) ||
                            (!Parameters.UseIntegrationSecurity && String.IsNullOrEmpty(Parameters.DBUserName));
            }

            if (fillError)
            {
                QCMessageBox.Show(Strings.PleaseFillAllFields, Strings.SomeFieldsNotSpecified, InformationWindowType.Attention);
            }

            return !fillError;
        }

        private void CbxDatabaseTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips calls made before the layout column or the helper exist, such as a selection
            // change raised before the page has loaded.
            if (Credential == null || Parameters == null) return;

            // Needs an item to be selected; its Tag string becomes the stored type.
            Parameters.DBType = (string)((ComboBoxItem)cbxDatabaseType.SelectedItem).Tag;
            // Oracle hides the auth radios and collapses their rows, shows the port rows and
            // narrows the credential column; every other type reverses this.
            if (Parameters.DBType == "Oracle")
            {
                Credential.Width = new GridLength(17);
                radioAuthWindow.Visibility = Visibility.Hidden;
                radioAuthSQL.Visibility = Visibility.Hidden;
                AuthWindow.Height = new GridLength(0);
                AuthSQL.Height = new GridLength(0);
                rowPort.Height = GridLength.Auto;
                rowPortNext.Height = GridLength.Auto;
            }
            else
            {
                rowPort.Height = new GridLength(0);
                rowPortNext.Height = new GridLength(0);
                Credential.Width = new GridLength(34);
                radioAuthWindow.Visibility = Visibility.Visible;
                radioAuthSQL.Visibility = Visibility.Visible;
                AuthWindow.Height = GridLength.Auto;
                AuthSQL.Height = GridLength.Auto;
            }
            UpdateCredentials();
        }

        void UpdateCredentials()
        {
            // Login and password are editable for Oracle always, for MSSQL only when SQL auth is
            // checked, and for any other type never.
            var enabled = Parameters.DBType == "Oracle" || (Parameters.DBType == "MSSQL" && radioAuthSQL.IsChecked == true);

            labelDBLogin.IsEnabled = enabled;
            txtDBLogin.IsEnabled = enabled;
            labelDBPassword.IsEnabled = enabled;
            txtDBPassword.IsEnabled = enabled;

        }


        private void RadioAuthWindowChecked(object sender, RoutedEventArgs e)
        {
            // Ignores Checked events raised before the helper is created.
            if (Parameters == null) return;

            Parameters.UseIntegrationSecurity = true;
            UpdateCredentials();
        }

        private void RadioAuthSqlChecked(object sender, RoutedEventArgs e)
        {
            if (Parameters == null) return;

            Parameters.UseIntegrationSecurity = false;
            UpdateCredentials();
        }

    }
}
