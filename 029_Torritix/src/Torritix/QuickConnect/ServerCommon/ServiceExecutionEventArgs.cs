/*
 * Immutable event data carrying a service execution stage and an optional message.
 */
using System;

namespace Torritix.QuickConnect.ServerCommon
{
    public class ServiceExecutionEventArgs : EventArgs
    {
        private readonly ServiceExecutionStage serviceExecutionStage;
        private readonly string message;

        public ServiceExecutionStage ExecutionStage {
            get { return serviceExecutionStage; }
        }

        public string Message
        {
            get { return message; }
        }

        /// <summary>
        /// Sets no message, so Message returns null for event args built this way.
        /// </summary>
        public ServiceExecutionEventArgs(ServiceExecutionStage executionStage)
        {
            serviceExecutionStage = executionStage;
        }

        public ServiceExecutionEventArgs(ServiceExecutionStage executionStage, string message)
        {
            serviceExecutionStage = executionStage;
            this.message = message;
        }
    }
}
