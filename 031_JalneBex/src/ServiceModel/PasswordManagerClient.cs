/*
 * A WCF client for IPasswordManager that forwards each call unchanged to the channel supplied by
 * ClientBase. The two lookup methods return ConnectionEntry sequences, either all available
 * connections or those for a user given by Guid. ResetPassword and ChangePassword take a sequence
 * of the same type. Nothing here catches exceptions, so channel failures reach the caller.
 */
using System;
using System.ServiceModel;
using System.Collections.Generic;
using JalneBex.ServiceModel.DataContracts.PasswordManagerContracts;

namespace JalneBex.ServiceModel
{
    public class PasswordManagerClient : ClientBase<IPasswordManager>, IPasswordManager
    {
        #region Constructors

        /// <summary>
        /// Uses the single default endpoint configured for IPasswordManager.
        /// </summary>
        public PasswordManagerClient()
        {
        }

        public PasswordManagerClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public PasswordManagerClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public PasswordManagerClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public PasswordManagerClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }
        #endregion


        #region IPasswordManager Members

        public IEnumerable< ConnectionEntry > GetAllAvailableConnections()
        {
            return base.Channel.GetAllAvailableConnections();
        }

        public IEnumerable< ConnectionEntry > GetAvailableConnectionsForUser(Guid userObjectGuid)
        {
            return base.Channel.GetAvailableConnectionsForUser(userObjectGuid);
        }

        /// <summary>
        /// Both the bool result and the errors dictionary come straight from the service reply.
        /// This method adds no checks of its own.
        /// </summary>
        public bool ResetPassword(Guid userObjectGuid, string newPassword, IEnumerable< ConnectionEntry > connections, out IDictionary< string, string > errors)
        {
            return base.Channel.ResetPassword(userObjectGuid, newPassword, connections, out errors);
        }

        /// <summary>
        /// Same shape as ResetPassword, with the old password sent as well.
        /// </summary>
        public bool ChangePassword(Guid userObjectGuid, string oldPassword, string newPassword, IEnumerable< ConnectionEntry > connections, out IDictionary< string, string > errors)
        {
            return base.Channel.ChangePassword(userObjectGuid, oldPassword, newPassword, connections, out errors);
        }

        #endregion
    }
}
