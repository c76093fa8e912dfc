namespace Torritix.QuickConnect.UI.ToolsAndSettingsMenu
{
    using Torritix.QuickConnect.UI.Tabs.HomeTab.ConfigurateServiceDbWizard.Pages;
    using Torritix.QuickConnect.UI.ToolsAndSettingsMenu.ViewModels;
    using Torritix.QuickConnect.UI.UICommon;

    /// <summary>
    /// Interaction logic for ServicePortSelectionDialog.xaml
    /// </summary>
    public partial class ServicePortSelectionDialog : DialogPage
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ServicePortSelectionDialog class.
        /// </summary>
        /// <param name="isChangeInRuntime">
        /// True if uses it when changing data authentication type for existing server database.
        /// False if uses it when asks port when initializes dialog.
        /// </param>
        public ServicePortSelectionDialog(bool isChangeInRuntime)
        {
            InitializeComponent();

            // When the dialog is opened at runtime, the XAML labels are replaced with neutral
            // wording and the title is hidden. At startup the default text, which says the port is
            // not available, is kept.
            if (isChangeInRuntime)
            {
                ShowPageTitle = false;
                PageTitle = "Communication Port";
                lblPortDescription.Text = "Specify an available communication port for Quick Connect Sync Engine.";
                lblPort.Text = "TCP port: ";
            }
        }

        #endregion

        /// <summary>
        /// The base page checks run first, and the view model's Validate only runs if they pass.
        /// </summary>
        public override bool Validate()
        {
            return base.Validate() &&
                   Utils.ExecuteViewModelAction(this, (ServicePortSelectionDialogViewModel vm) => vm.Validate());
        }
    }
}
