using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Torritix.QuickConnect.ServiceModelPublic
{
    public class QCPasswordSyncServiceClient : ClientBase<IQCPasswordSyncServiceContract>, IQCPasswordSyncServiceContract
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public QCPasswordSyncServiceClient() { }

        public QCPasswordSyncServiceClient(string endpointConfigurationName)
            : base(endpointConfigurationName) { }

        public QCPasswordSyncServiceClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress) { }

        public QCPasswordSyncServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress) { }

        public QCPasswordSyncServiceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress) { }

        /// <summary>
        /// Only the "{" and "}" markers and any exception are logged; the passwords never are.
        /// </summary>
        public bool SetObjectPassword(QCObjectEntry qcObject, string oldPassword, string newPassword, out string errorMessage)
        {
            log.Debug("{");
            try
            {
                return Channel.SetObjectPassword(qcObject, oldPassword, newPassword, out errorMessage);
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

        public bool ResetObjectPassword(QCObjectEntry qcObject, string newPassword, out string errorMessage)
        {
            log.Debug("{");
            try
            {
                return Channel.ResetObjectPassword(qcObject, newPassword, out errorMessage);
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
