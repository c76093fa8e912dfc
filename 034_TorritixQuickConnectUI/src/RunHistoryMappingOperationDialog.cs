using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Details of a mapping operation of a run: the two objects it pairs or unpairs. Shown for
    /// reading only, so it closes without acting.
    /// </summary>
    public class RunHistoryMappingOperationDialog : RunHistoryEditModeMappingOperationDialog
    {
        public RunHistoryMappingOperationDialog(IItemWithView<SystemEntry> leftView, IItemWithView<SystemEntry> rightView, IRefAttrValuesProvider refAttrValueProvider)
            : base(leftView, rightView, refAttrValueProvider, null)
        {
            DataReady = true;
        }

        public override bool Validate()
        {
            return true;
        }
    }
}
