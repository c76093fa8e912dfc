/*
 * Supplies the Active Directory connector's UI to the host: the wizard shows only the main page,
 * property pages add the advanced page, and both icons come from bitmap resources.
 */
#region using

using Torritix.QuickConnect.UI.Connectors.ADConnectorUI.Properties;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using System.Collections.Generic;
using System.Windows.Media;

#endregion

namespace Torritix.QuickConnect.UI.Connectors.ADConnectorUI {
   
    internal class ADPageManager : ConnectorUI {
        
        public override IEnumerable<ConnectorPage> GetWizardPages() {
            return new List<ConnectorPage> { new AdMainPage() };
        }

        /// <summary>
        /// Each call returns new page instances, so no page is shared between the wizard and
        /// property dialogs.
        /// </summary>
        public override IEnumerable<ConnectorPage> GetPropertyPages() {
            return new List<ConnectorPage> { new AdMainPage(), new AdvancedPage() };
        }

        public override ImageSource GetIcon() {
            return ImageHelper.GetImageSourceFromBitmap_Streaming(Resources.connectorAD);
        }

        public override ImageSource GetSmallIcon() {
            return ImageHelper.GetImageSourceFromBitmap_Streaming(Resources.connectorAD_16);
        }
    }

}
