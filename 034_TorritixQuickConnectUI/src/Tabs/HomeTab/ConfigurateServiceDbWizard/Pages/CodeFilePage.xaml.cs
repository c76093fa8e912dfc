namespace Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Pages
{
    using System.Windows;
    using System.Windows.Controls;
    using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.ViewModels;
    using Torritix.QuickConnect.UI.UICommon.Wizard;

    /// <summary>
    /// Page of the wizard that allows to specify the encriptiion keys code file.
    /// </summary>
    public partial class CodeFilePage : WizardPage
    {
        /// <summary>
        /// Prepares a new instance of the <see cref="CodeFilePage"/> class.
        /// </summary>
        public CodeFilePage()
        {
            InitializeComponent();
            // PasswordBox.Password is not a dependency property and cannot be bound, so every
            // change is pushed into the view model by hand.
            passwordBox.PasswordChanged += (o, e) => UpdatePassword();
        }

        /// <summary>
        /// Gets or sets a value indicating whether data is ready is this page.
        /// </summary>
        /// <value><c>true</c> if data is ready; otherwise, <c>false</c>.</value>
        public override bool DataReady
        {
            get
            {
                // Recomputed from the view model on each read, ignoring any value given to the
                // setter. Without a DataContext this returns false.
                return this.ExecuteViewModelAction<CodeFileViewModel, bool>(vm => vm.IsValid());
            }

            set
            {
                base.DataReady = value;
            }
        }

        /// <summary>
        /// Validates the user input.
        /// </summary>
        /// <returns><c>True</c> if user input allows to go to the next page; otherwise <c>False</c>.</returns>
        public override bool Validate()
        {
            if (!base.Validate())
            {
                return false;
            }

            // The file is saved when leaving the page. A failed save returns false and keeps the
            // wizard on this page.
            return this.ExecuteViewModelAction<CodeFileViewModel, bool>(vm => vm.SaveCodeFile());
        }

        private void UpdatePassword()
        {
            this.ExecuteViewModelAction<CodeFileViewModel, string>(vm => vm.CodeFilePassword = passwordBox.Password);
        }
    }
}
