using System;

namespace Torritix.QuickConnect.UnifiedConnectorModel.UI
{
    /// <summary>
    /// A page of a connector's UI. The console gives every page the connection's parameters and
    /// its connector before showing it.
    /// </summary>
    public class ConnectorPage : SimpleDialogPage
    {
        public IConnectionParameterCollection ConnectionParameters { get; set; }

        public IConnectorProxy ConnectorProxy { get; set; }

        /// <summary>
        /// Whether the page holds enough to try a connection.
        /// </summary>
        public virtual bool TestConnectionCommand_CanExecuted()
        {
            return ConnectionParameters != null && ConnectorProxy != null;
        }

        /// <summary>
        /// Connects with the parameters to prove they work. A failure is thrown on, or, with
        /// throwOnError false, shown as "Connection failed" and answered false.
        /// </summary>
        protected bool TestConnect(IConnectorProxy connectorProxy, IConnectionParameterCollection connectionParameters, bool throwOnError = true)
        {
            try
            {
                connectorProxy.Connect(connectionParameters);
                return true;
            }
            catch (Exception ex)
            {
                if (throwOnError)
                    throw;

                QCMessageBox.Show(ex, "Connection failed");
                return false;
            }
        }
    }
}
