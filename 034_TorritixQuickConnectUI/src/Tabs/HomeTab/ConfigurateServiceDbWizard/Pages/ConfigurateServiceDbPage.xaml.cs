namespace Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Pages
{
    using System.Windows;
    using System.Windows.Controls;
    using Torritix.QuickConnect.UI.UICommon.Wizard;

    /// <summary>
    /// Interaction logic for ConfigurateServiceDbPage.xaml
    /// </summary>
    public partial class ConfigurateServiceDbPage : WizardPage
    {
        /// <summary>
        /// Prepares a new instance of the <see cref="ConfigurateServiceDbPage"/> class.
        /// </summary>
        public ConfigurateServiceDbPage()
        {
            // Only loads the XAML. It overrides neither DataReady nor Validate, so the base page
            // decides whether Next is allowed.
            InitializeComponent();
        }
    }
}
