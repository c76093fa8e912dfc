namespace Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Pages
{
    using System.Windows;
    using System.Windows.Controls;
    using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.ViewModels;
    using Torritix.QuickConnect.UI.UICommon.Wizard;

    /// <summary>
    /// Page of the wizard that allows to specify SQL server credentials.
    /// </summary>
    public partial class SpecifySqlSettingsPage : WizardPage
    {
        /// <summary>
        /// Prepares a new instance of the <see cref="SpecifySqlSettingsPage"/> class.
        /// </summary>
        public SpecifySqlSettingsPage()
        {
            InitializeComponent();
            // PasswordBox.Password cannot be bound, so each change is copied into the view model
            // by hand.
            passwordBox.PasswordChanged += (o, e) => UpdatePassword();
        }

        private void UpdatePassword()
        {
            this.ExecuteViewModelAction<SpecifySqlSettingsViewModel, string>(vm => vm.Password = passwordBox.Password);
        }

        /// <summary>
        /// Gets or sets a value indicating whether data is ready is this page.
        /// </summary>
        /// <value><c>true</c> if data is ready; otherwise, <c>false</c>.</value>
        public override bool DataReady
        {
            get
            {
                // With no Validate override, the page can be left whenever the view model reports
                // valid input.
                return this.ExecuteViewModelAction<SpecifySqlSettingsViewModel, bool>(vm => vm.IsValid());
            }

            set
            {
                base.DataReady = value;
            }
        }
    }
}
