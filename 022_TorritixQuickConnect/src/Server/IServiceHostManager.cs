using System.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// This interface abstracts all stuff which controls the success of opening service host
    /// </summary>
    interface IServiceHostManager
    {
        /// <summary>
        /// The method name keeps its misspelling; renaming it means changing every implementer.
        /// </summary>
        EndpointAddress GetQcPasswordSerivceEndpointAddress();

        void OpenConfigurationHost();

        /// <summary>
        /// Returns false when opening fails; GetHostStatuses reports the status of each host.
        /// </summary>
        bool Open();

        void Close();

        void CloseConfigurationHost();

        ServiceHostOpeningStatus[] GetHostStatuses();
    }
}
