/*
 * Edits the merge method of one MergeValueRule. The method is copied in when the dialog opens, and
 * the rule is changed only when Validate runs.
 */
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UI.BasicControls.ViewModels;
using Torritix.QuickConnect.UI.BasicControls;
using Torritix.QuickConnect.UI.ConfigurationManagers;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.UI.UICommon;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels
{
    public class TwoWaySyncOptionsDialogViewModel : ViewModelBase
    {
        private readonly MergeValueRule _sourceRule;

        private MergeMethod _attrAction = default(MergeMethod);

        public TwoWaySyncOptionsDialogViewModel(MergeValueRule rule)
        {
            _sourceRule = rule;
            _attrAction = rule.MethodToMerge;
        }

        public MergeMethod AttrAction
        {
            get { return _attrAction; }
            set
            {
                _attrAction = value;
                Notify("AttrAction");
            }
        }

        /// <summary>
        /// Writes the chosen method back to the rule and never rejects input. As a result, the rule
        /// changes whenever validation runs, whatever the dialog's final outcome.
        /// </summary>
        public override bool Validate()
        {
            _sourceRule.MethodToMerge = _attrAction;
            return true;
        }
    }
}
