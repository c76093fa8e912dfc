using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Torritix.QuickConnect.ServiceModelPublic
{
    public class QCWorkflowServiceClient : ClientBase<IQCWorkflowServiceContract>, IQCWorkflowServiceContract
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public QCWorkflowServiceClient() { }

        public QCWorkflowServiceClient(string endpointConfigurationName)
            : base(endpointConfigurationName) { }

        public QCWorkflowServiceClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress) { }

        public QCWorkflowServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress) { }

        public QCWorkflowServiceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress) { }

        /// <summary>
        /// The "{" and "}" debug lines bracket each call. An exception is logged at debug level and
        /// rethrown with its stack trace kept.
        /// </summary>
        public long StartWorkflowRun(string workflowName)
        {
            log.Debug("{");
            try
            {
                return Channel.StartWorkflowRun(workflowName);
            }
            catch (Exception ex)
            {
                log.DebugException(String.Empty, ex);
                throw;
            }
            finally
            {
                log.Debug("}");
            }
        }

        public string GetWorkflowStatus(string workflowName)
        {
            log.Debug("{");
            try
            {
                return Channel.GetWorkflowStatus(workflowName);
            }
            catch (Exception ex)
            {
                log.DebugException(String.Empty, ex);
                throw;
            }
            finally
            {
                log.Debug("}");
            }
        }
    }
}
