/*
 * Declares a view model that adds no state or behaviour beyond its ViewModelBase base.
 */
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;

namespace Torritix.QuickConnect.UI.Tabs.MappingTab.ViewModels
{
    public class MappingRuleScopeDialogViewModel : ViewModelBase
    {
        public MappingRuleScopeDialogViewModel() { }
    }
}
