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
    }
}
