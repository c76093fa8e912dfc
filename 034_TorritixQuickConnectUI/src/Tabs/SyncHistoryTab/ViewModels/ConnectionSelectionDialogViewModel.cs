using System;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;

namespace Torritix.QuickConnect.UI.Tabs.SyncHistoryTab.ViewModels
{
    /// <summary>
    /// View Model for ConnectionSelectionDialog
    /// </summary>
    public class ConnectionSelectionDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Connection Item type
        /// </summary>
        private Connection _selectedConnection;

        /// <summary>
        /// Gets or sets the selected connection.
        /// </summary>
        /// <value>
        /// The selected connection.
        /// </value>
        public Connection SelectedConnection
        {
            get { return _selectedConnection; }
            set { _selectedConnection = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionSelectionDialogViewModel"/> class.
        /// </summary>
        public ConnectionSelectionDialogViewModel()
        {
        }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        public override bool Validate()
        {
            // Stays false unless a connector is created and Connect returns without throwing, so a
            // dialog with nothing selected does not validate.
            bool ok = false;

            if (_selectedConnection != null)
            {
                try
                {
                    //create connector based on selected connection
                    using (QcConnector connector = LocalConfiguration.ConnectorsManager.GetConnector(_selectedConnection))
                    {
                        connector.Connect(_selectedConnection);
                        ok = true;
                    }
                }
                catch (Exception e)
                {
                    QCMessageBox.Show(e.Message, "Connection failed");
                }
            }

            return ok;
        }
    }
}
