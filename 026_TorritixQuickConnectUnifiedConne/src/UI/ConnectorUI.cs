using System.Collections.Generic;
using System.Windows.Media;

namespace Torritix.QuickConnect.UnifiedConnectorModel.UI
{
    /// <summary>
    /// A connector's UI as the console loads it from the connector's folder: its pages and icons.
    /// </summary>
    public abstract class ConnectorUI
    {
        /// <summary>
        /// Pages of the wizard that creates a connection, in the order shown.
        /// </summary>
        public abstract IEnumerable<ConnectorPage> GetWizardPages();

        /// <summary>
        /// Pages that edit an existing connection; the wizard pages unless the connector has others.
        /// </summary>
        public virtual IEnumerable<ConnectorPage> GetPropertyPages()
        {
            return GetWizardPages();
        }

        /// <summary>
        /// The page of the connector's password sync settings, or null when it has none.
        /// </summary>
        public virtual ConnectorPage GetPasswordSyncPage()
        {
            return null;
        }

        public virtual ImageSource GetIcon()
        {
            return null;
        }

        public virtual ImageSource GetSmallIcon()
        {
            return null;
        }
    }
}
