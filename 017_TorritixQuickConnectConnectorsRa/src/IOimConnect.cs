namespace Torritix.QuickConnect.Connectors.RalveLia {
    /// <summary>
    /// Connection lifecycle contract. Disconnect closes every open connection, so it must cover all
    /// connections that Connect opened.
    /// </summary>
    public interface IOimConnect {
        /// <summary>
        /// Connects to the external system.
        /// </summary>
        /// <param name="connectionParameters">A collection of "management" paramters that the system uses to
        /// establish the connection with the external system.</param>
        /// <param name="connectorCfg">Connect's optional parameter for connecting to the target system. This
        /// usually contains non-management paramters of the connection.</param>
        void Connect(QcConnectionParameterCollection connectionParameters, OimConnectorConfiguration connectorCfg);

        /// <summary>
        /// Disconnects from all open connections.
        /// </summary>
        void Disconnect();
    }
}
