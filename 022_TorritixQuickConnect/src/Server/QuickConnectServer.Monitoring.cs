namespace Torritix.QuickConnect.Server
{
    internal partial class QuickConnectServer
    {
        /// <summary>
        /// The server's own start, stop and failure stages go to the event log.
        /// </summary>
        private void StartServiceExecutionProgressMonitoring()
        {
            ExecutionProgress += Managers.EventLogManager.ServiceExecutionProgress;
        }

        private void StopServiceExecutionProgressMonitoring()
        {
            ExecutionProgress -= Managers.EventLogManager.ServiceExecutionProgress;
        }
    }
}
