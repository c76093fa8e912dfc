namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab.EditStep
{
    using System.Windows.Data;
    using Torritix.QuickConnect.ServiceModel;
    using Torritix.QuickConnect.UI.Tabs.WorkflowsTab.EditStep.ViewModels;
    using Torritix.QuickConnect.UI.UICommon.Wizard;
    using System.Windows;

    /// <summary>
    /// Interaction logic for Page1_ChooseExtension.xaml
    /// </summary>
    public partial class Page1_ChooseExtension : WizardPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Page1_ChooseExtension"/> class.
        /// </summary>
        public Page1_ChooseExtension()
        {
            // Loads the XAML, which wires the view source's Filter event to the handler below.
            this.InitializeComponent();
        }

        #region Overrides of WizardPage

        /// <summary>
        /// Validates that all the required selections are done
        /// </summary>
        /// <returns>True if all the required selections are made.</returns>
        public override bool Validate()
        {
            var viewmodel = DataContext as Page1_ChooseExtensionViewModel;
            // A missing or differently typed DataContext counts as incomplete, so the wizard
            // cannot move past this page until the view model is attached and reports its choices
            // made.
            return viewmodel != null && viewmodel.Validate();
        }

        #endregion

        /// <summary>
        /// Handles Filter on HandlingMethodsView's CollectionViewSource.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            // This method adds a filter on the CollectionViewSource, to include
            // only those workflow types which are applicable in this scenario
            // (Create, modify)

            var workflowType = (HandlingMethodsSeq)e.Item;

            // Keeps only the two handling methods this step supports; every other
            // HandlingMethodsSeq value, including any added to the enum later, is hidden from the
            // list.
            e.Accepted = ((workflowType == HandlingMethodsSeq.Pre)
                || (workflowType == HandlingMethodsSeq.Post));
        }
    }
}
