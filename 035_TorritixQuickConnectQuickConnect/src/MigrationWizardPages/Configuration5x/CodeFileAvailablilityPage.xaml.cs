/*
 * Code-behind for the 5.x page where the user decides whether to supply an existing code file. It
 * works through CodeFileAvailability5xViewModel. Readiness and validation succeed outright when
 * the box is unchecked. Otherwise they require the nested SelectCodeFileViewModel to be valid and
 * then to read the file.
 */
using System.Windows;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.Configuration5x.ViewModels;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.MiscClasses;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.Configuration5x
{
    /// <summary>
    /// Interaction logic for CodeFileAvailablilityPage.xaml
    /// </summary>
    public partial class CodeFileAvailabilityPage
    {
        public CodeFileAvailabilityPage()
        {
            InitializeComponent();
        }

        public override bool DataReady
        {
            // This parses as (checked && IsValid) || !checked. An unchecked box always enables the
            // page; a checked box needs a valid file selection.
            get { return MigrationWizardUtils.ExecuteViewModelAction<CodeFileAvailability5xViewModel, bool>(this, vm => vm.IsCodeFileChecked && vm.SelectCodeFileViewModel.IsValid() || !vm.IsCodeFileChecked); }
            set { base.DataReady = value; }
        }

        public override bool Validate()
        {
            if (!base.Validate())
                return false;

            // Short-circuiting means ReadCodeFile is attempted only for a checked box, and only
            // after base.Validate has succeeded.
            return MigrationWizardUtils.ExecuteViewModelAction<CodeFileAvailability5xViewModel, bool>(this, vm => vm.IsCodeFileChecked && vm.SelectCodeFileViewModel.ReadCodeFile() || !vm.IsCodeFileChecked);
        }
    }
}
