using System.Windows.Controls;

namespace Torritix.QuickConnect.ServiceModel
{
	/// <summary>
	/// A page an extension adds to the console's configuration dialog; the dialog shows it as a
	/// tab titled EditPageTitle and moves on only when Validate returns true.
	/// </summary>
	public class QcExtensionPage : UserControl
	{
		public virtual string EditPageTitle { get; set; }

		public virtual bool Validate()
		{
			return true;
		}
	}
}
