using Torritix.QuickConnect.UI.UICommon.Wizard;

namespace Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages
{
	/// <summary>
	/// Interaction logic for Page1.xaml
	/// </summary>
	public partial class Page1 : WizardPage
	{
		/// <summary>
		/// Page with an empty grid; it only loads its XAML.
		/// </summary>
		public Page1()
		{
			InitializeComponent();
		}
	}
}
