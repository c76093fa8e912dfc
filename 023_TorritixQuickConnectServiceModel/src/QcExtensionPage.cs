using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.ServiceModel
{
	/// <summary>
	/// A page an extension adds to the console's configuration dialog; the dialog shows it as a
	/// tab titled EditPageTitle and moves on only when Validate returns true. It is a SimpleDialogPage
	/// (whose Validate it has), as the console's wizards and dialogs take it.
	/// </summary>
	public class QcExtensionPage : SimpleDialogPage
	{
		public virtual string EditPageTitle { get; set; }
	}
}
