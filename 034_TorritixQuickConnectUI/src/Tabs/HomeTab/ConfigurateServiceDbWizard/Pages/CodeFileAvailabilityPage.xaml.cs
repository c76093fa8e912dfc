namespace Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Pages
{
    using System.Windows;
    using System.Windows.Controls;
    using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.ViewModels;
    using Torritix.QuickConnect.UI.UICommon.Wizard;

    /// <summary>
    /// Interaction logic for CodeFileAvailablilityPage.xaml
    /// </summary>
    public partial class CodeFileAvailabilityPage : WizardPage
    {
        /// <summary>
        /// Prepares a new instance of the <see cref="CodeFileAvailabilityPage"/> class.
        /// </summary>
        public CodeFileAvailabilityPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets a value indicating whether data is ready is this page.
        /// </summary>
        /// <value><c>true</c> if data is ready; otherwise, <c>false</c>.</value>
        public override bool DataReady
        {
            get
            {
                // Read as (have file && selection valid) || no file, since && binds tighter than
                // ||. Choosing to continue without a file is always ready.
                return this.ExecuteViewModelAction<CodeFileAvailabilityViewModel, bool>(vm => vm.IHaveCodeFileChecked && vm.SelectCodeFileViewModel.IsValid()
                   || vm.IDoNotHaveCodeFileChecked);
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

            // Short-circuiting reads the code file only when the user says they have one. A failed
            // read blocks moving on.
            return this.ExecuteViewModelAction<CodeFileAvailabilityViewModel, bool>(vm => vm.IHaveCodeFileChecked && vm.SelectCodeFileViewModel.ReadCodeFile()
                || vm.IDoNotHaveCodeFileChecked);
        }
    }
}
