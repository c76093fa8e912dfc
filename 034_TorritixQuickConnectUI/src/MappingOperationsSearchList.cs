/*
 * Search-results list typed for mapping operations; it adds no members and passes the property
 * descriptors, item provider and details dialog factory unchanged to the SearchListBase
 * constructor.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// This class provides search results list for mapping operations.
    /// </summary>
    internal class MappingOperationsSearchList : SearchListBase<IMappingOperation>
    {
        public MappingOperationsSearchList(IList<QcPropertyDescriptor> propertyDescriptors,
            ISearchListItemProvider<IMappingOperation> itemProvider, IDetailsDialogFactory<IMappingOperation> detailsDialogFactory)
            : base(propertyDescriptors, itemProvider, detailsDialogFactory)
        {
        }
    }
}
