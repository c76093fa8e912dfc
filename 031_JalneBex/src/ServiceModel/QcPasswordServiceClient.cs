/*
 * A WCF client for IQcPasswordService with the standard ClientBase constructors. Its two methods
 * send a password sync to the service, either for one object or as a batch of ChangePasswordEntry
 * items, each together with a list of connection Guids. Arguments are forwarded unchanged, and
 * both methods return nothing.
 */
using System.Collections.Generic;
using System;
using System.ServiceModel;
using JalneBex.ServiceModel.DataContracts.QcPasswordService;

namespace JalneBex.ServiceModel
{
    public class QcPasswordServiceClient : ClientBase<IQcPasswordService>, IQcPasswordService
    {
        #region Constructors
        public QcPasswordServiceClient()
        {
        }

        public QcPasswordServiceClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public QcPasswordServiceClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public QcPasswordServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public QcPasswordServiceClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }
        
        #endregion


        #region IQcPasswordService Members

        /// <summary>
        /// utcTime is passed as given. This proxy does not convert it or check its DateTimeKind.
        /// </summary>
        public void SyncPassword(DateTime utcTime, string id, string objectType, string password, IList< Guid > connectionIds)
        {
            base.Channel.SyncPassword(utcTime, id, objectType, password, connectionIds);
        }

        /// <summary>
        /// The batch form takes one shared list of connection Guids for all entries.
        /// </summary>
        public void SyncPasswords(IList< ChangePasswordEntry > entries, IList< Guid > connectionIds)
        {
            base.Channel.SyncPasswords(entries, connectionIds);
        }

        #endregion
    }
}
