/*
 * Starts the migration when this final wizard page becomes visible, by calling StartMigration on
 * its data context.
 */
using System.Windows;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.ViewModels;
using Torritix.QuickConnect.UI.UICommon.Wizard;

namespace Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages
{
	/// <summary>
	/// Interaction logic for PageLast_MigrationProcess.xaml
	/// </summary>
	public partial class PageLast_MigrationProcess : WizardPage
	{
		public PageLast_MigrationProcess()
		{
			InitializeComponent();
			IsVisibleChanged += PageLast_MigrationProcess_IsVisibleChanged;
		}

		private void PageLast_MigrationProcess_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// IsVisibleChanged also fires when the page is hidden, so the check restricts the
			// start to becoming visible; showing the page again starts it again.
			if (IsVisible)
			{
				(DataContext as PageLast_MigrationProcessViewModel).StartMigration();
			}
		}
	}
}
