/*
 * Static entry point that returns a new RequestBuilder bound to one RequestBuilderContext and to
 * the ImmediateStatusManager that receives its building warnings. It holds no state of its own, so
 * each call yields an independent builder.
 */
using ConfigManagers = Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using static Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.QcPasswordService.RequestBuilders;
using Torritix.QuickConnect.QcPasswordService.StatusManager;
using DbManagers = Torritix.QuickConnect.QcProjects.DbManagers;
using static Torritix.QuickConnect.QcProjects.DbManagers;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using LogManager = NLog.LogManager;
using Logger = NLog.Logger;

namespace Torritix.QuickConnect.QcPasswordService
{
    internal static class RequestBuilderFactory
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The builder keeps the context by reference and writes SouceObject and TargetObject into
        /// it while building a request.
        /// </summary>
        public static RequestBuilder CreateRequestBuilder(
            RequestBuilderContext context, 
            ImmediateStatusManager<BuildingRequestStatus> statusManager)
        {
            return new RequestBuilder(context, statusManager);
        }
    }
}
