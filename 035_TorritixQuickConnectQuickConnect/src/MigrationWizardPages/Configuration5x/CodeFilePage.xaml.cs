/*
 * Wizard page where the user creates a new code file. The PasswordBox.Password property cannot be
 * data-bound in WPF, so every change is pushed into the CodeFileViewModel by hand. DataReady
 * mirrors the view model's IsValid. Validate first runs base validation and then calls
 * SaveCodeFile, which writes the file and reports failure by returning false.
 */
using System.Windows;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.Configuration5x.ViewModels;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.MiscClasses;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.Configuration5x
{
    /// <summary>
    /// Interaction logic for CodeFilePage.xaml
    /// </summary>
    public partial class CodeFilePage
    {
        #region constructor

        public CodeFilePage()
        {
            InitializeComponent();
            // The handler copies the box content on every keystroke, so the view model always
            // holds the current password when IsValid or SaveCodeFile reads it.
            var passwordBoxHandler = new RoutedEventHandler((a1, a2) => UpdatePassword());
            this.passwordBox.PasswordChanged += passwordBoxHandler;
        }

        #endregion constructor

        #region properties

        public override bool DataReady
        {
            get { return MigrationWizardUtils.ExecuteViewModelAction<CodeFileViewModel, bool>(this, vm => vm.IsValid()); }
            set { base.DataReady = value; }
        }

        #endregion properties

        #region methods

        public override bool Validate()
        {
            if (!base.Validate())
                return false;

            // SaveCodeFile generates a fresh shared key each time it runs, so validating twice
            // overwrites the previous key.
            return MigrationWizardUtils.ExecuteViewModelAction<CodeFileViewModel, bool>(this, vm => vm.SaveCodeFile());
        }

        #endregion methods

        #region private methods

        private void UpdatePassword()
        {
            // The string type argument matches the result of the assignment expression; the
            // returned value is not used.
            MigrationWizardUtils.ExecuteViewModelAction<CodeFileViewModel, string>(this, vm => vm.CodeFilePassword = this.passwordBox.Password);
        }

        #endregion private methods
    }
}
