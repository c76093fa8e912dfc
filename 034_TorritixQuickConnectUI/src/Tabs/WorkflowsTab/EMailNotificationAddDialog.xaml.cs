/*
 * Code-behind for the add/edit alert dialog page; it sets the page title and description from the
 * view model's IsAdd flag whenever the DataContext changes.
 */
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UI.UICommon;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab
{
    /// <summary>
    /// Interaction logic for EMailNotificationAddDialog.xaml
    /// </summary>
    public partial class EMailNotificationAddDialog : DialogPage
    {
        


	    public EMailNotificationAddDialog()
        {
            InitializeComponent();
            this.DataContextChanged += EMailNotificationAddDialog_DataContextChanged;
        }

        

        /// <summary>
        /// The view model is used only here and not kept, and a context of another type leaves the
        /// previous title and description in place.
        /// </summary>
        void EMailNotificationAddDialog_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            EmailNotificationAddDialogViewModel vm = this.DataContext as EmailNotificationAddDialogViewModel;
            if (vm != null)
            {
                this.PageTitle = vm.IsAdd ? "Add Alert" : "Edit Alert";
                this.Description = vm.IsAdd ? "Specify settings for the alert you want to create." : "View or modify the workflow alert settings.";
            }
        }
    }
}
