// WCF client proxy of IQcRollback: every operation forwards to the channel.
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    public class QcRollbackClient : ClientBase<IQcRollback>, IQcRollback
    {
        public QcRollbackClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public QcRollbackClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public void Rollback(SyncHistoryOperation operation)
        {
            Channel.Rollback(operation);
        }
    }
}
