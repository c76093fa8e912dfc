using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.UI.BasicControls;

namespace Torritix.QuickConnect.UI.BasicControls.ViewModels
{
	/// <summary>
	/// The General tab comes first and starts selected. The extension's pages follow in the order
	/// it returns them.
	/// </summary>
	public class EditExtensionHandlerViewModel : MultiTabEditPageViewModel
	{
		#region public Methods
		public EditExtensionHandlerViewModel(SimpleDialogPage generalPageWithVM, IExtensionAdapter ext)
		{
			TabPages.Add("General", generalPageWithVM);
			SelectedTabPage = generalPageWithVM;
			IList<ServiceModel.QcExtensionPage> extPages = ext.GetUIPages();
			for (int i = 0; i < extPages.Count; i++)
			{
				// Each extension page must be a SimpleDialogPage; the titles must be unique if
				// TabPages is keyed by title. A page without a title is named after its extension.
				TabPages.Add(extPages[i].EditPageTitle ?? ext.Name, new ExtensionPageHost(extPages[i]));

			}
		}
		#endregion
	}
}
