/*
 * Wizard page where the user picks an existing code file. DataReady follows
 * SelectCodeFileViewModel.IsValid. Validate runs base validation before attempting ReadCodeFile,
 * so the file is read only after the page's own checks pass.
 */
using System.Windows;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.Configuration5x.ViewModels;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.MiscClasses;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.Configuration5x
{
    /// <summary>
    /// Interaction logic for SelectCodeFilePage.xaml
    /// </summary>
    public partial class SelectCodeFilePage : WizardPage
    {
        public SelectCodeFilePage()
        {
            InitializeComponent();
        }

        public override bool DataReady
        {
            get { return MigrationWizardUtils.ExecuteViewModelAction<SelectCodeFileViewModel, bool>(this, vm => vm.IsValid()); }
            set { base.DataReady = value; }
        }

        public override bool Validate()
        {
            if (!base.Validate())
                return false;

            // The page validates only if ReadCodeFile returns true.
            return MigrationWizardUtils.ExecuteViewModelAction<SelectCodeFileViewModel, bool>(this, vm => vm.ReadCodeFile());
        }
    }
}
