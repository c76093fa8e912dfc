using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.Connectors.ExchangeConnectorUI
{
    /// <summary>
    /// The Exchange connector's UI, named in its ConnectorConfig.xml (UIConfiguration): the console
    /// shows these pages for an Exchange connection instead of the default page.
    /// </summary>
    public class ConnectorPageManager : ConnectorUI
    {
        public override IEnumerable<ConnectorPage> GetWizardPages()
        {
            return new List<ConnectorPage> { new AdvancedConnectionPage() };
        }
    }
}
