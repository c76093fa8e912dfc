using System.Collections.Generic;
using System.ServiceModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Service operation contract for enumerating the available connectors.
    /// </summary>
    [ServiceContract(SessionMode = System.ServiceModel.SessionMode.Required, Namespace = "QuickConnect")]
    public interface IQcConnectorsEnumeratorService
    {
        /// <summary>
        /// enumerates available connectors for the current running instance
        /// </summary>
        [OperationContract]
        List<QcConnectorInfo> EnumerateConnectors();
    }
}
