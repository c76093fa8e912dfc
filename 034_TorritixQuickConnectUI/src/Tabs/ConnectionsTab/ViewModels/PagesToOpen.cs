/*
 * Names which connection page to open: General, ConnectionInformation or Scope, with the values 0,
 * 1 and 2, so an unset field reads as General.
 */
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.ConfigurationManagers;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.UI.Enums;
using System.Windows;

namespace Torritix.QuickConnect.UI.Tabs.ConnectionsTab.ViewModels
{
    public enum PagesToOpen
    {
        General,
        ConnectionInformation,
        Scope
    }
}
