// WCF client proxy of IQcPasswordService: every operation forwards to the channel.
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    public class QcPasswordServiceClient : ClientBase<IQcPasswordService>, IQcPasswordService
    {
        public QcPasswordServiceClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public QcPasswordServiceClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public void SyncPassword(DateTime utcTime, string id, string objectType, string password, IList<Guid> connectionIds)
        {
            Channel.SyncPassword(utcTime, id, objectType, password, connectionIds);
        }

        public void SyncPasswords(IList<ChangePasswordEntry> entries, IList<Guid> connectionIds)
        {
            Channel.SyncPasswords(entries, connectionIds);
        }
    }
}
