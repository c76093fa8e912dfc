/*
 * Declares RunNowDialogViewModel, which adds nothing to ViewModelBase.
 */
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;

namespace Torritix.QuickConnect.UI.Tabs.MappingTab.ViewModels
{
    public class RunNowDialogViewModel : ViewModelBase
    {
    }
}
