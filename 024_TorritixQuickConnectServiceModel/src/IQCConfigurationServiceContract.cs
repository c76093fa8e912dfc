/*
 * Lists workflows through a paged channel. CreateWorkflowsChannel returns a Guid, GetWorkflowsPage
 * is called with it repeatedly, and CloseSyncHistoryChannel takes the same Guid.
 * SessionMode.Required means the binding must support sessions.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModelPublic
{
    [ServiceContract(Namespace = "Torritix.QuickConnect.ServiceModelPublic.IQCConfigurationServiceContract", SessionMode = SessionMode.Required)]
    public interface IQCConfigurationServiceContract
    {
        [OperationContract]
        Guid CreateWorkflowsChannel(string workflowNameFilter);

        [OperationContract]
        IList<Workflow> GetWorkflowsPage(Guid channelId, int pageSize);

        [OperationContract]
        bool CloseSyncHistoryChannel(Guid channelId);
    }
}
