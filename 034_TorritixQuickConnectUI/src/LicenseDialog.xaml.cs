using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Torritix.QuickConnect.UI.UICommon;

using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Interaction logic for LicenseDialog.xaml
    /// </summary>
    public partial class LicenseDialog : DialogPage
    {
        /// <summary>
        /// Registered with no metadata, so License defaults to null until set or bound. The
        /// "License" name must match the CLR property so XAML bindings resolve.
        /// </summary>
        public static DependencyProperty LicenseProperty = DependencyProperty.Register("License", typeof(ConnectionLicenseInformation), typeof(LicenseDialog));

        /// <summary>
        /// Keep this wrapper to GetValue and SetValue only, because bindings and XAML write the
        /// dependency property directly and skip it.
        /// </summary>
        public ConnectionLicenseInformation License
        {
            get
            {
                return (ConnectionLicenseInformation)GetValue(LicenseProperty);
            }
            set
            {
                SetValue(LicenseProperty, value);
            }
        }

        public LicenseDialog()
        {
            // Builds the XAML tree and wires btnUpdate's Click handler.
            InitializeComponent();
        }

        /// <summary>
        /// Handles the Click event of the btnUpdate control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // asks the service again, as the Licenses command does when it opens the dialog
            DataContext = LocalConfiguration.QcServiceClient.GetLicenseInformation().ToList();
        }
    }
}
