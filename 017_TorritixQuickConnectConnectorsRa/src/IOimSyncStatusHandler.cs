namespace Torritix.QuickConnect.Connectors.RalveLia {
    /// <summary>
    /// Contains status information about each object that is processed during an update session of the connector.
    /// </summary>
    public interface IOimSyncStatusHandler {
        /// <summary>
        /// Called once for each object processed during an update session, reporting its outcome.
        /// </summary>
        void HandleObjectSyncStatus(QcObjectSyncStatus status);
    }
}
