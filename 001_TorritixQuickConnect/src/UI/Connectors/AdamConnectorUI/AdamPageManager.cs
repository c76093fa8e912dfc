/*
 * Supplies the ADAM connector's UI: one connection page for the wizard, that page plus
 * AdvancedPage for the properties view, and icons converted from bitmap resources.
 */
using System.Windows.Media;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using System.Collections.Generic;
using System.Windows;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.Connectors.AdamConnectorUI.Properties;

namespace Torritix.QuickConnect.UI.Connectors.AdamConnectorUI
{
    public class AdamPageManager : ConnectorUI
    {
        public override IEnumerable<ConnectorPage> GetWizardPages()
        {
            // Each call builds new page instances, so no page state is shared between calls.
            return new List<ConnectorPage> { new ADAMConnection() };
        }

        public override IEnumerable<ConnectorPage> GetPropertyPages()
        {
            return new List<ConnectorPage> { new ADAMConnection(), new AdvancedPage() } ;
        }

        public override ImageSource GetIcon()
        {
            return ImageHelper.GetImageSourceFromBitmap_Streaming(Resources.connectorADAM);
        }

        public override ImageSource GetSmallIcon()
        {
            return ImageHelper.GetImageSourceFromBitmap_Streaming(Resources.connectorADAM_16);
        }
    }
}
