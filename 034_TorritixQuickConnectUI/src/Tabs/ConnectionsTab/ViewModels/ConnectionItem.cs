using System;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using System.Windows.Input;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UI.Utils;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.Tabs.ConnectionsTab.ViewModels
{
    /// <summary>
    /// Represents one connection item for presenting it in UI list.
    /// </summary>
    public class ConnectionItem : Notifier
    {

        #region Public Accessors

        private Connection _connection;

        public Connection Connection
        {
            get 
            {
                return _connection;
            }
            private set
            {
                _connection = value;
                NotifyConnection();
            }
        }

        private string _connectorType;

        public string ConnectorType
        {
            get { return _connectorType; }
        }

        private ServiceModel.QcConnectorInfo _connectorConfig;

        public ServiceModel.QcConnectorInfo ConnectorConfig
        {
            get
            {
                return _connectorConfig;
            }
        }

        /// <summary>
        /// Command for the button to launch editing of this connection.
        /// </summary>
        private ICommand _editConnectionCommand;
        public ICommand EditConnectionCommand
        {
            get
            {
                if (_editConnectionCommand == null)
                {
                    _editConnectionCommand = new DelegateCommand<PagesToOpen>(EditConnection);
                }

                return _editConnectionCommand;
            }
        }


        #endregion

        #region Constructor

        /// <summary>
        /// When the connector is not found in the local configuration, the raw ConnectorId is shown
        /// as the type.
        /// </summary>
        public ConnectionItem(Connection connection)
        {
            this._connection = connection;

            _connectorConfig = LocalConfiguration.GetConnector(connection.ConnectorId);
            
            _connectorType = _connectorConfig != null ? _connectorConfig.Name : connection.ConnectorId;
        }

        /// <summary>
        /// Notifies the field Connection, and all other fields from the same object (if any).
        /// </summary>
        public void NotifyConnection()
        {
            Notify("Connection");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Editing works on a clone, so the shown connection stays unchanged unless the dialog is
        /// confirmed.
        /// </summary>
        private void EditConnection(PagesToOpen pageToOpen)
        {
            // create connection editing context for later operations
            CommonConnectionData data = new CommonConnectionData(Connection.Clone());

            // A failed connection or schema load is reported but does not stop the edit page from
            // opening.
            try
            {
                // attempt to connect to the changing connection, otherwise show error and do nothing
                LongOperation.Process(data.EnsureConnectedAndSchemaCached, new SplashControl());
            } 
            catch(Exception ex)
            {
                QCMessageBox.Show(ex, "Cannot connect or get schema");
            }

            ConnectionEditPage page = new ConnectionEditPage(data, pageToOpen);

            // show the edit dialog;
            // if OK is clicked, change the current connection - setting the new one to connection manager
            UpdateEditDialog dialog = new UpdateEditDialog(page, isOk =>
            {
                // The finally block disposes the editing data and navigates back whether or not
                // the edit was accepted.
                try
                {
                    if (isOk)
                    {
                        // Assigning through the property raises the Connection change notification
                        // for bound views.
                        Connection = data.Connection;
                    }
                }
                finally
                {
                    data.Dispose();
                    NavigationHost.GoBack(); // get back to the connections page
                }
            });

            NavigationHost.GotoPage(dialog); // navigate to the page
        }

        /// <summary>
        /// Returns connection's name to show it in a combo box.
        /// </summary>
        public override string ToString()
        {
            if (_connection != null)
            {
                return _connection.Name;
            }
            else
            {
                return null;
            }
        }

        #endregion

    }
}
