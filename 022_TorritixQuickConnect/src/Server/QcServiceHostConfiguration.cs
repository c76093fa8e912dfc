using System.Linq;
using System.ServiceModel;
using NLog;
using Torritix.QuickConnect.Server.ServiceEnvironments;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// The configuration host's service: reads and changes the net.tcp port that the service hosts
    /// listen on, reopening them on the new port, and reports whether they opened. It stays open
    /// while the other hosts are closed, so a port clash can be mended from a client.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    internal class QcServiceHostConfiguration : IQcServiceHostConfiguration
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private const string ServiceHostsName = "QcServiceHosts";

        public int? GetNetTcpBindingPort()
        {
            return ServiceEnvironment.Instance.NetTcpBindingPort;
        }

        public ServiceHostOpeningStatus ChangeNetTcpBindingPort(int? port)
        {
            log.Info("change net.tcp port to {0}", port);
            IServiceHostManager hostManager = Managers.ServiceHostManager;
            hostManager.Close();
            ServiceEnvironment.Instance.SetNetTcpBindingPort(port);
            hostManager.Open();
            return GetServiceHostStatus();
        }

        /// <summary>
        /// The first host that did not open, or success when all did.
        /// </summary>
        public ServiceHostOpeningStatus GetServiceHostStatus()
        {
            ServiceHostOpeningStatus failed = Managers.ServiceHostManager.GetHostStatuses()
                .FirstOrDefault(s => s.Result != ServiceHostOpeningResult.Success);
            return failed ?? new ServiceHostOpeningStatus { Name = ServiceHostsName, Result = ServiceHostOpeningResult.Success };
        }
    }
}
