/*
 * Wizard page for SQL settings that takes its readiness from SpecifySqlSettings54ViewModel and
 * applies the settings through the wizard view model when validated.
 */
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.MiscClasses;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.ViewModels;
using Torritix.QuickConnect.UI.UICommon.Wizard;

namespace Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages
{
	/// <summary>
	/// Interaction logic for SpecifySqlSettings54Page.xaml
	/// </summary>
	public partial class SpecifySqlSettings54Page : WizardPage
	{
		private MigrationWizardViewModel migrationWizardViewModel;

		public SpecifySqlSettings54Page(MigrationWizardViewModel migrationWizardViewModel)
		{
			InitializeComponent();
			this.migrationWizardViewModel = migrationWizardViewModel;
			// PasswordBox.Password is not a bindable dependency property, so each change is copied
			// into the view model by hand.
			passwordBox.PasswordChanged += (a1,a2)=>UpdatePassword();
		}

		private void UpdatePassword()
		{
			MigrationWizardUtils.ExecuteViewModelAction<SpecifySqlSettings54ViewModel, string>(this, vm => vm.Password = passwordBox.Password);
		}

		public override bool DataReady
		{
			get
			{
				// Recomputed from the view model on each read; a value that is set goes to the
				// base class and does not change what this getter returns.
				return MigrationWizardUtils.ExecuteViewModelAction<SpecifySqlSettings54ViewModel, bool>(this, vm => vm.IsValid());
			}
			set
			{
				base.DataReady = value;
			}
		}

		public override bool Validate()
		{
			migrationWizardViewModel.ApplyDbSettings();
			// Never rejects, so the IsValid checks behind DataReady are this page's only gate.
			return true;
		}
	}
}
