using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.Dialogs;
using Torritix.QuickConnect.UI.ConfigurationManagers;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.UI.Tabs.ConnectionsTab.ViewModels.Scripting;
using Torritix.QuickConnect.UI.Tabs.ConnectionsTab.ViewModels.Extensions;
using Torritix.QuickConnect.UI.Enums;
using System.Windows;
using Torritix.QuickConnect.UI.DataContexts.Extensions;
using Torritix.QuickConnect.UI.Tabs.ConnectionsTab.Validators;
using Torritix.QuickConnect.UI.Validators;
using Torritix.QuickConnect.UI.Controls.Extensions;

namespace Torritix.QuickConnect.UI.Tabs.ConnectionsTab.ViewModels
{
    /// <summary>
    /// Names the page to open: General, ConnectionInformation or Scope. Values default to 0, 1 and
    /// 2, so reordering changes any stored number.
    /// </summary>
    public enum PagesToOpen
    {
        General,
        ConnectionInformation,
        Scope
    }
}
