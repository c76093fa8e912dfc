/*
 * Search list for picking a system entry. Its details button reads Select and, instead of opening
 * a dialog, closes the hosting window with a true dialog result.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.UI
{
	internal class SelectObjectSearchList : SearchListBase<SystemEntry>
	{
		public SelectObjectSearchList(IList<QcPropertyDescriptor> propertyDescriptors,
			ISearchListItemProvider<SystemEntry> itemProvider)
			:base(propertyDescriptors, itemProvider, null)
		{
			btnDetails.Content = "Select";
		}

		protected override void ShowDetailsDialog(ContentControl dlg)
		{
			System.Windows.Window.GetWindow(this).DialogResult = true;
		}
	}
}
