/*
 * Lists the two actions for a click on a user, opening a details dialog or a map dialog.
 * OpenDetailsDialog has the value 0 and is therefore the default.
 */
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.UI.ConfigurationManagers;
using Torritix.QuickConnect.UI.UICommon;
using System.Windows;
using Torritix.QuickConnect.UI.UICommon.CommonControls;
using System.Windows.Controls;
using Torritix.QuickConnect.UI.Enums;

namespace Torritix.QuickConnect.UI.Tabs.FindUserTab.ViewModels
{
    public enum UserClickAction
    {
        OpenDetailsDialog,
        OpenMapDialog
    }
}
