using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel;

namespace Torritix.QuickConnect.ServerCommon
{
    public interface IConnectorInfoProvider
    {
        List<QcConnectorInfo> GetConnectorInfos();

        QcConnectorInfo GetConnectorInfoById(string id);
    }
}
