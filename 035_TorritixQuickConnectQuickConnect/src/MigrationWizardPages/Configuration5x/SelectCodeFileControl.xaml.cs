/*
 * User control that copies its password box content into the SelectCodeFileViewModel on every
 * PasswordChanged event, because the password cannot be bound. The view model is the one that
 * MigrationWizardUtils.ExecuteViewModelAction resolves for this control.
 */
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.Configuration5x.ViewModels;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.MiscClasses;

namespace Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.Configuration5x
{
    /// <summary>
    /// Interaction logic for SelectCodeFileControl.xaml
    /// </summary>
    public partial class SelectCodeFileControl : UserControl
    {
        public SelectCodeFileControl()
        {
            InitializeComponent();

            var passwordBoxHandler = new RoutedEventHandler((a1, a2) => UpdateCodeFilePassword());
            this.codeFilePasswordBox.PasswordChanged += passwordBoxHandler;
        }

        private void UpdateCodeFilePassword()
        {
            // This assignment keeps the view model's CodeFilePassword equal to the box at all
            // times.
            MigrationWizardUtils.ExecuteViewModelAction<SelectCodeFileViewModel, string>(this, vm => vm.CodeFilePassword = this.codeFilePasswordBox.Password);
        }
    }
}
