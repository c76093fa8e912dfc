/*
 * Exposes workflow configuration through a per-session service that hands workflows out in pages
 * over a channel: a caller creates a channel from a name filter, pulls pages by channel id, and
 * then closes the channel.
 */
using System;
using System.Collections.Generic;

using NLog;
using System.ServiceModel;

using ServiceModel = Torritix.QuickConnect.ServiceModel;
using ServiceModelInternal = Torritix.QuickConnect.ServiceModel.Internal;
using static Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using Torritix.QuickConnect.ServiceModelPublic;

namespace Torritix.QuickConnect.Server
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true, InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
    class QCConfigurationService : ChannelBasedService, IQCConfigurationServiceContract
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        #region IQCConfigurationServiceContract Members


        /// <summary>
        /// The channel is built from the whole filtered array, with its length as the item count.
        /// </summary>
        public Guid CreateWorkflowsChannel(string workflowNameFilter)
        {
            ServiceModelInternal.Workflow[] workflows = WorkflowConfigManager.GetWorkflowsByNameFilter(workflowNameFilter);

            return ChannelManager.CreateChannel<ServiceModelInternal.Workflow>(workflows, workflows.Length);
        }

        public IList<ServiceModelInternal.Workflow> GetWorkflowsPage(Guid channelId, int pageSize)
        {
            return ChannelManager.GetNextItems<ServiceModelInternal.Workflow>(channelId, pageSize);
        }

        /// <summary>
        /// Disposes whichever channel has this id, workflow channels included, and returns
        /// ChannelManager's result.
        /// </summary>
        public bool CloseSyncHistoryChannel(Guid channelId)
        {
            return ChannelManager.DisposeChannel(channelId);
        }

        #endregion
    }
}
