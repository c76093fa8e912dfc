using Torritix.QuickConnect.ServerCommon;

namespace Torritix.QuickConnect.RemoteConnectorsServer {
    internal partial class QCRemoteConnectorsServer {
        /// <summary>
        /// The server's execution stages go to the log while it runs.
        /// </summary>
        private void StartServiceExecutionProgressMonitoring() {
            ExecutionProgress += LogExecutionProgress;
        }

        private void StopServiceExecutionProgressMonitoring() {
            ExecutionProgress -= LogExecutionProgress;
        }

        private static void LogExecutionProgress(object sender, ServiceExecutionEventArgs e) {
            log.Info("QCRemoteConnectorsServer {0} {1}", e.ExecutionStage, e.Message);
        }
    }
}
