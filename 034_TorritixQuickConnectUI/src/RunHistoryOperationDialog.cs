using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Details of an operation of a run: its source and target objects side by side. The same
    /// view as for a failed operation, with no error to show.
    /// </summary>
    public class RunHistoryOperationDialog : RunHistoryOperationErrorDialog
    {
        public RunHistoryOperationDialog(IItemWithView<IOperation> sourceView, IItemWithView<IOperation> targetView, IRefAttrValuesProvider refAttrValueProvider)
            : base(sourceView, targetView, refAttrValueProvider)
        {
        }
    }
}
