/*
 * Web service contract for receiving a batch of log events; the namespace is a const because
 * attribute arguments must be compile-time constants.
 */
namespace NLog.LogReceiverService
{
    using System.ServiceModel;

    [ServiceContract(Namespace = LogReceiverServiceConfig.WebServiceNamespace)]
    public interface ILogReceiverServer
    {
        [OperationContract]
        void ProcessLogMessages(NLogEvents events);
    }

    internal static class LogReceiverServiceConfig
    {
        internal const string WebServiceNamespace = "http://nlog-project.org/ws/";
    }
}
