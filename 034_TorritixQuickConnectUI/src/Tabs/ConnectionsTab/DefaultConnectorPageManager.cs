/*
 * Connector UI whose wizard consists of one DefaultConnectorUI page; each GetWizardPages call
 * builds a new list holding a new page instance.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.Tabs.ConnectionsTab
{
    public class DefaultConnectorPageManager : Torritix.QuickConnect.UnifiedConnectorModel.UI.ConnectorUI
    {
        public override IEnumerable<ConnectorPage> GetWizardPages()
        {
            return new List<ConnectorPage>(new ConnectorPage[] { new DefaultConnectorUI() });
        }

    }
}
