/*
 * Supplies this connector's UI parts: a wizard made of the single connection page, a password
 * synchronisation settings page, and large and small icons built from embedded bitmaps. Each call
 * to a page method returns a new page instance.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.UI.Connectors.TelveDex.Properties;

namespace Torritix.QuickConnect.UI.Connectors.TelveDex
{
    class ActiveEntryPageManager : ConnectorUI
    {
        public override IEnumerable<ConnectorPage> GetWizardPages()
        {
            return new List<ConnectorPage>
                       {
                            new ActiveEntryConnection()
                       };
        }

        public override ConnectorPage GetPasswordSyncPage()
        {
            return new PasswordSyncSettings();
        }

        /// <summary>
        /// The icon and the small icon come from two separate bitmap resources.
        /// </summary>
        public override ImageSource GetIcon()
        {
            return ImageHelper.GetImageSourceFromBitmap_Streaming(Resources.connectorActiveEntry);
        }

        public override ImageSource GetSmallIcon() 
        {
            return ImageHelper.GetImageSourceFromBitmap_Streaming(Resources.connectorActiveEntry_16);
        }
    }
}
