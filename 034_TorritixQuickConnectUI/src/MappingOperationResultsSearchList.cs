/*
 * Search-results list typed for mapping operation results; it adds no members of its own and
 * passes the property descriptors, item provider and details dialog factory unchanged to the
 * SearchListBase constructor.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// This class provides search results list for mapping operation results.
    /// </summary>
    internal class MappingOperationResultsSearchList : SearchListBase<IMappingOperationResult>
    {
        public MappingOperationResultsSearchList(IList<QcPropertyDescriptor> propertyDescriptors,
            ISearchListItemProvider<IMappingOperationResult> itemProvider, IDetailsDialogFactory<IMappingOperationResult> detailsDialogFactory)
            : base(propertyDescriptors, itemProvider, detailsDialogFactory)
        {
        }
    }
}
