/*
 * Dialog page for the LDAP security flags. Each time it becomes visible it copies them from the
 * shared AdamWrapper into its controls, and it copies them back only in Validate, so toggling
 * controls changes nothing in the wrapper until Validate runs.
 */
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.UI.UICommon;

namespace Torritix.QuickConnect.UI.Connectors.AdamConnectorUI
{
    /// <summary>
    /// Interaction logic for ADAMConnectionProperties.xaml
    /// </summary>
    public partial class ADAMConnectionProperties : DialogPage
    {
        public static readonly DependencyProperty AdamWrapperProperty = DependencyProperty.Register("AdamWrapper", typeof(AdamWrapper), typeof(ADAMConnectionProperties));
        public AdamWrapper AdamWrapper
        {
            get { return GetValue(AdamWrapperProperty) as AdamWrapper; }
            set { SetValue(AdamWrapperProperty, value); }
        }

        public ADAMConnectionProperties()
        {
            InitializeComponent();
            this.IsVisibleChanged += (sender, e) =>
            {
                if (IsVisible)
                {
                    this.radEncrypt.IsChecked = this.AdamWrapper.SignEncryptLDAP;
                    this.radSSL.IsChecked = this.AdamWrapper.EnableSSL;
                    this.chkCert.IsChecked = this.AdamWrapper.EnableSertificateRevocationListChecking;
                }
            };
            radDecrypt.Checked += radDecrypt_Checked;
        }

        public override bool Validate()
        {
            // An unset (null) IsChecked counts as false.
            this.AdamWrapper.SignEncryptLDAP = radEncrypt.IsChecked ?? false;
            this.AdamWrapper.EnableSSL = radSSL.IsChecked ?? false;
            this.AdamWrapper.EnableSertificateRevocationListChecking = chkCert.IsChecked ?? false;
            return true;
        }

        private void radDecrypt_Checked(object sender, RoutedEventArgs e)
        {
            // Choosing the unencrypted option clears encryption, SSL and the revocation-list check
            // together through one chained assignment.
            radEncrypt.IsChecked = radSSL.IsChecked = chkCert.IsChecked = false;
        }
    }
}
