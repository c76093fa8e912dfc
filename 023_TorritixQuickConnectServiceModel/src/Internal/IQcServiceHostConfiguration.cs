using System.ServiceModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Quick Connect service host configuration service contract.
    /// </summary>
    [ServiceContract(Namespace = "QuickConnect")]
    public interface IQcServiceHostConfiguration
    {
        /// <summary>
        /// Returns the NetTcpBinding port number known to the service host or null, if the port number is not known.
        /// </summary>
        /// <remarks>Returns null, if the service host is not successfully initialized.</remarks>
        [OperationContract]
        int? GetNetTcpBindingPort();

        /// <summary>
        /// Changes the NetTcpBinding port number in the service host and in the app.config.local file.
        /// The service host has to be restarted for the changes to take effect.
        /// </summary>
        /// <param name="port">A new port number.</param>
        [OperationContract]
        ServiceHostOpeningStatus ChangeNetTcpBindingPort(int? port);

        /// <summary>
        /// Returns the service host openning status.
        /// </summary>
        /// <returns>the service host openning status.</returns>
        [OperationContract]
        ServiceHostOpeningStatus GetServiceHostStatus();
    }
}
