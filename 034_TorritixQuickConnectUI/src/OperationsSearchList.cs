/*
 * Operations search list that passes its column descriptors, row provider and details dialog
 * factory straight to the shared base and adds nothing of its own.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI
{
	internal class OperationsSearchList : SearchListBase<IOperation>
	{
		public OperationsSearchList(IList<QcPropertyDescriptor> propertyDescriptors,
			ISearchListItemProvider<IOperation> itemProvider, IDetailsDialogFactory<IOperation> detailsDialogFactory) :
				base(propertyDescriptors, itemProvider, detailsDialogFactory)
		{
		}
	}
}
