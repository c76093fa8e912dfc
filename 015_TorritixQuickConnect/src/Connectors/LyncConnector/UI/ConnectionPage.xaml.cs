using System;
using System.Windows;
using System.Windows.Input;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.Connectors.LyncConnector.UI
{
    /// <summary>
    /// Interaction logic for ConnectionPage.xaml
    /// </summary>
    public partial class ConnectionPage
    {
        public static readonly DependencyProperty ParametersProperty =
            DependencyProperty.Register("Parameters", typeof(ConnectionInfoHelper), typeof(ConnectionPage));

        // this property is the means for binding xaml to data model from viewModel
        public ConnectionInfoHelper Parameters
        {
            get { return (ConnectionInfoHelper)GetValue(ParametersProperty); }
            set { SetValue(ParametersProperty, value); }
        }

        #region constructor
        public ConnectionPage()
        {
            InitializeComponent();

            // The helper is rebuilt every time the page becomes visible, so it always wraps the
            // current ConnectionParameters.
            this.IsVisibleChanged += (param0, param1) =>
            {
                if (IsVisible)
                {
                    Parameters = new ConnectionInfoHelper(ConnectionParameters); // initialize information model
                    // PasswordBox cannot be bound, so the stored password is copied in by hand
                    // whenever the page is shown.
                    Password.Password = Parameters.Password;
                }
            };
        }
        #endregion

        #region Wizard interface

        // This method is called for final validation
        // If method returns false - user will no be able to move further
        public override bool Validate()
        {
            return TryConnect();
        }

        /// <summary>
        /// Field checks run first so no connection attempt is made with blanks; any exception from
        /// the test is shown and counted as a failure.
        /// </summary>
        private bool TryConnect()
        {
            if (!CheckParameters())
                return false;

            try
            {
                // try to connect
                return TestConnect(ConnectorProxy, ConnectionParameters); // this result indicates if we were able to connect to source with this parameters
            }
            catch (Exception ex)
            {
                QCMessageBox.Show(ex);
                return false;
            }
        }
        #endregion

        #region event handlers
        /// <summary>
        /// Copies the password on each key release, since a PasswordBox has no binding to push
        /// changes into Parameters.
        /// </summary>
        private void txtPassword_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // set unencrypted password value
            Parameters.Password = Password.Password;
        }

        private void btnTestConnection_Click(object sender, RoutedEventArgs e)
        {
            if(TryConnect())
                QCMessageBox.Show(Resource.Text_ConnectionSettingsValidText, Resource.Text_ConnectionSettingsValidTitle, InformationWindowType.Information);
        }
        #endregion

        /// <summary>
        /// Checks the controls' own text rather than the parameter collection, and stops at the
        /// first missing field so only one message appears.
        /// </summary>
        private bool CheckParameters()
        {
            if (string.IsNullOrEmpty(LyncUrl.Text))
            {
                QCMessageBox.Show(Resource.Text_ComputerNameNotSpecified, Resource.Text_ParameterNotSpecified);
                return false;
            }

            if (string.IsNullOrEmpty(Login.Text) || string.IsNullOrEmpty(Password.Password))
            {
                QCMessageBox.Show(Resource.Text_UsernameOrPasswordNotSpecified, Resource.Text_ParameterNotSpecified);
                return false;
            }

            return true;
        }
    }
}
