/*
 * SQL settings wizard page for the 5x configuration. It reads readiness from
 * SpecifySqlSettings5xViewModel and applies the settings on validation.
 */
using System.Windows;
using System.Windows.Controls;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.MiscClasses;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.ViewModels;
using Torritix.QuickConnect.UI.UICommon.Wizard;

namespace Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages
{
	/// <summary>
	/// Interaction logic for SpecifySqlSettings5xPage.xaml
	/// </summary>
	public partial class SpecifySqlSettings5xPage : WizardPage
	{
		private MigrationWizardViewModel _vm;

		public SpecifySqlSettings5xPage(MigrationWizardViewModel vm)
		{
			InitializeComponent();
			_vm = vm;
			// Password changes are copied by hand because PasswordBox.Password cannot be bound.
			txtPassword.PasswordChanged += (a1, a2) => UpdatePassword();
		}

		private void UpdatePassword()
		{
			// Writes straight to the view model's Model.Password, not to a property of the view
			// model itself.
			MigrationWizardUtils.ExecuteViewModelAction<SpecifySqlSettings5xViewModel, string>(this, vm => vm.Model.Password = txtPassword.Password);
		}

		public override bool DataReady
		{
			get
			{
				// Evaluated on every read; the setter only stores the value in the base class.
				return MigrationWizardUtils.ExecuteViewModelAction<SpecifySqlSettings5xViewModel, bool>(this, vm => vm.IsValid());
			}
			set
			{
				base.DataReady = value;
			}
		}

		public override bool Validate()
		{
			// Applies the settings and always accepts, leaving the readiness check to DataReady.
			_vm.ApplyDbSettings();
			return true;
		}
	}
}
