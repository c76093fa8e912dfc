/*
 * Code-behind for the add/edit outgoing mail profile dialog page. Whenever its DataContext becomes
 * an AddEditMailConfigDialogViewModel, it sets the title and description from IsAdd, and it hands
 * validation to that view model.
 */
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UI.UICommon;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
    /// <summary>
    /// Interaction logic for AddEditMailConfigDialog.xaml
    /// </summary>
    public partial class AddEditMailConfigDialog : DialogPage
    {

        /// <summary>
        /// Reset on each DataContext change, and set to null when the new context is of another
        /// type.
        /// </summary>
        AddEditMailConfigDialogViewModel _vm = null;

        public AddEditMailConfigDialog()
        {
            InitializeComponent();
            this.DataContextChanged += AddEditMailConfigDialog_DataContextChanged;

        }


        private void AddEditMailConfigDialog_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _vm = this.DataContext as AddEditMailConfigDialogViewModel;
            // When the context is of another type, the previous title and description stay as they
            // were.
            if (_vm != null)
            {
                this.PageTitle = _vm.IsAdd ? "Add Outgoing Mail Profile" : "Edit Outgoing Mail Profile";
                this.Description = _vm.IsAdd ? "Specify settings for the outgoing mail profile you want to create." : "View or modify the outgoing mail profile settings.";
            }
        }

        /// <summary>
        /// Validation is entirely the view model's and needs a matching DataContext to have been
        /// set first.
        /// </summary>
        public override bool Validate()
        {
            return _vm.Validate();
        }
   
    }
}
