/*
 * Groups an object type, connection data, a container collection and a filter as plain
 * auto-properties, with no logic or change notification of their own.
 */
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;

namespace Torritix.QuickConnect.UI.Tabs.MappingTab.ViewModels
{
    public class SetMappingScopesDialogViewModel : ViewModelBase
    {
        public SetMappingScopesDialogViewModel() { }
        public string ObjectType { get; set; }
        public ConnectionData ConnectionData { get; set; }
        public ContainerNodeCollection Containers { get; set; }
        public Filter Filter { get; set; }
    }
}
