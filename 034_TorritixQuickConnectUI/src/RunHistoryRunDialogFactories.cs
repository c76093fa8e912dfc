using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.Tabs.SyncHistoryTab;
using Torritix.QuickConnect.UI.Tabs.SyncHistoryTab.ViewModels;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Details of a finished workflow run: the page with its steps' counters.
    /// </summary>
    internal class RunHistoryByWorkflowDialogFactory : IDetailsDialogFactory<IWorkflowSyncHistoryRun>
    {
        private readonly IQcSyncHistory syncHistoryReader;

        public RunHistoryByWorkflowDialogFactory(IQcSyncHistory syncHistoryReader)
        {
            this.syncHistoryReader = syncHistoryReader;
        }

        public ContentControl CreateDetailsDialog(IItemWithView<IWorkflowSyncHistoryRun> selectedItem)
        {
            // The run is read again so the page shows its latest counters.
            var run = syncHistoryReader.GetWorkflowRun(selectedItem.SourceItem.RunId) ?? selectedItem.SourceItem;
            return new RunCountersPage { DataContext = new RunCountersPageViewModel(run), Header = run.RunName };
        }
    }

    /// <summary>
    /// Details of a finished mapping run: the page with its counters.
    /// </summary>
    internal class RunHistoryByMappingDialogFactory : IDetailsDialogFactory<IMappingSyncHistoryRun>
    {
        private readonly IQcSyncHistory syncHistoryReader;

        public RunHistoryByMappingDialogFactory(IQcSyncHistory syncHistoryReader)
        {
            this.syncHistoryReader = syncHistoryReader;
        }

        public ContentControl CreateDetailsDialog(IItemWithView<IMappingSyncHistoryRun> selectedItem)
        {
            var run = syncHistoryReader.GetMappingRun(selectedItem.SourceItem.RunId) ?? selectedItem.SourceItem;
            return new RunCountersPage { DataContext = new RunCountersPageViewModel(run), Header = run.RunName };
        }
    }

    /// <summary>
    /// Details of a nested operation of a workflow step run (such as a reference value update):
    /// shown like the step's own operations.
    /// </summary>
    internal class RunHistoryNestedOperationsDialogFactory : IDetailsDialogFactory<IOperation>
    {
        private readonly RunHistoryWorkflowStepOperationDialogFactory operationDialogFactory;

        public RunHistoryNestedOperationsDialogFactory(IWorkflowStepRunConfiguration runConfig, ServiceModel.NestedOperationsDescriptor descriptor,
            IRefAttrValuesProvider refAttrValuesProvider, bool leftSideObjects)
        {
            operationDialogFactory = new RunHistoryWorkflowStepOperationDialogFactory(runConfig, null, refAttrValuesProvider);
        }

        public ContentControl CreateDetailsDialog(IItemWithView<IOperation> selectedItem)
        {
            return operationDialogFactory.CreateDetailsDialog(selectedItem);
        }
    }
}
