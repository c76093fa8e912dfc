using System;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Listens to the service's monitor channel from creation until Dispose and raises the
    /// status changes of workflows and mappings as they arrive.
    /// </summary>
    public class QcExecutionMonitor : IQcExecutionMonitor
    {
        private readonly QcServiceMonitorCallback callback = new QcServiceMonitorCallback();
        private readonly QcServiceMonitorClient client;

        internal QcExecutionMonitor(Func<IQcServiceMonitorCallback, QcServiceMonitorClient> createClient)
        {
            this.callback.OnWorkflowStatusChanged += (sender, e) =>
            {
                var handler = OnWorkflowStatusChanged;
                if (handler != null)
                {
                    handler(this, new QcWorkflowEventArgs(e));
                }
            };
            this.callback.OnMappingStatusChanged += (sender, e) =>
            {
                var handler = OnMappingStatusChanged;
                if (handler != null)
                {
                    handler(this, new QcMappingEventArgs(e));
                }
            };
            this.client = createClient(this.callback);
            this.client.StartMonitoring();
        }

        public event EventHandler<QcWorkflowEventArgs> OnWorkflowStatusChanged;

        public event EventHandler<QcMappingEventArgs> OnMappingStatusChanged;

        public void Dispose()
        {
            this.client.StopMonitoring();
            try
            {
                this.client.Close();
            }
            catch (Exception)
            {
                this.client.Abort();
            }
        }
    }
}
