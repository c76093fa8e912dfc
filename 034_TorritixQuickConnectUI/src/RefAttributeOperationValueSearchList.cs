/*
 * Search list for reference attribute operation values that hands its descriptors, row provider
 * and details dialog factory straight to the shared base and adds nothing of its own.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI
{
	internal class RefAttributeOperationValueSearchList : SearchListBase<IRefAttributeOperationValue>
	{
		public RefAttributeOperationValueSearchList(IList<QcPropertyDescriptor> propertyDescriptors,
			ISearchListItemProvider<IRefAttributeOperationValue> itemProvider,
			IDetailsDialogFactory<IRefAttributeOperationValue> detailsDialogFactory) :
			base(propertyDescriptors, itemProvider, detailsDialogFactory)
		{
		}
	}
}
