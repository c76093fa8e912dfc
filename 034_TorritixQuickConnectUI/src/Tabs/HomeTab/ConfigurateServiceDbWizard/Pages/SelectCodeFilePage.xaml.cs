namespace Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Pages
{
    using System.Windows;
    using System.Windows.Controls;
    using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.ViewModels;
    using Torritix.QuickConnect.UI.UICommon.Wizard;

    /// <summary>
    /// Interaction logic for SelectCodeFilePage.xaml
    /// </summary>
    public partial class SelectCodeFilePage : WizardPage
    {
        /// <summary>
        /// Prepares a new instance of the <see cref="SelectCodeFilePage"/> class.
        /// </summary>
        public SelectCodeFilePage()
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
                // Ready as soon as the selection looks valid. The file itself is opened only in
                // Validate.
                return this.ExecuteViewModelAction<SelectCodeFileViewModel, bool>(vm => vm.IsValid());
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

            // The code file is read when leaving the page, so a file that cannot be read keeps the
            // wizard here.
            return this.ExecuteViewModelAction<SelectCodeFileViewModel, bool>(vm => vm.ReadCodeFile());
        }
    }
}
