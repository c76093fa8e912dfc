using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Objects of a connected system that a run counted.
    /// </summary>
    class SystemEntriesSearchList : SearchListBase<SystemEntry>
    {
        public SystemEntriesSearchList(IList<QcPropertyDescriptor> propertyDescriptors, ISearchListItemProvider<SystemEntry> itemProvider,
            IDetailsDialogFactory<SystemEntry> detailsDialogFactory)
            : base(propertyDescriptors, itemProvider, detailsDialogFactory)
        {
        }
    }

    /// <summary>
    /// Results of the operations of a run.
    /// </summary>
    class OperationResultsSearchList : SearchListBase<IOperationResult>
    {
        public OperationResultsSearchList(IList<QcPropertyDescriptor> propertyDescriptors, ISearchListItemProvider<IOperationResult> itemProvider,
            IDetailsDialogFactory<IOperationResult> detailsDialogFactory, bool toStartSearchOnLoad)
            : base(propertyDescriptors, itemProvider, detailsDialogFactory, toStartSearchOnLoad)
        {
        }
    }

    /// <summary>
    /// Mapping operations of a run in edit mode, where a pair can be unmapped.
    /// </summary>
    class EditModeMappingOperationsSearchList : EditModeMappingSearchList<IMappingOperation>
    {
        public EditModeMappingOperationsSearchList(IList<QcPropertyDescriptor> propertyDescriptors, ISearchListItemProvider<IMappingOperation> itemProvider,
            IDetailsDialogFactory<IMappingOperation> detailsDialogFactory)
            : base(propertyDescriptors, itemProvider, detailsDialogFactory)
        {
        }
    }
}
