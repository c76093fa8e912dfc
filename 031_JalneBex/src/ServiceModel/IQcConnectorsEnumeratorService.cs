using System.Collections.Generic;
using System.ServiceModel;

namespace JalneBex.ServiceModel
{
    /// <summary>
    /// Contract of the connectors enumerator as 5.3 clients call it: the connectors that this
    /// service instance offers, described in the 5.3 form.
    /// </summary>
    [ServiceContract(Namespace = "JalneBex.ServiceModel.IQcConnectorsEnumeratorService")]
    public interface IQcConnectorsEnumeratorService
    {
        [OperationContract]
        List<ConnectorInfo> EnumerateConnectors();
    }
}
