using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Search list of a mapping run in edit mode, where an opened object can be mapped by hand.
    /// </summary>
    abstract class EditModeMappingSearchList<TItem> : SearchListBase<TItem>
    {
        protected EditModeMappingSearchList(IList<QcPropertyDescriptor> propertyDescriptors, ISearchListItemProvider<TItem> itemProvider,
            IDetailsDialogFactory<TItem> detailsDialogFactory)
            : base(propertyDescriptors, itemProvider, detailsDialogFactory)
        {
        }
    }
}
