/*
 * Declares a session-based WCF contract for listing workflows page by page: CreateWorkflowsChannel
 * takes a name filter and returns a Guid channel id, GetWorkflowsPage reads pages from it, and
 * CloseSyncHistoryChannel takes it back.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using JalneBex.Common.Configuration;

namespace JalneBex.ServiceModelPublic
{
    [ServiceContract(Namespace = "JalneBex.ServiceModelPublic.IQCConfigurationServiceContract",
                     SessionMode = SessionMode.Required)]
    public interface IQCConfigurationServiceContract
    {
        [OperationContract]
        Guid CreateWorkflowsChannel(string workflowNameFilter);

        [OperationContract]
        IList< Workflow > GetWorkflowsPage(Guid channelId, int pageSize);

        [OperationContract]
        bool CloseSyncHistoryChannel(Guid channelId);
    }
}
