using System;
using System.Collections.Generic;
using System.ServiceModel;
using NLog;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// The password manager service: lists the connections whose objects can take a password and
    /// sets or changes a user's password in the chosen ones, through ArsAndAdUsersOperations.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal class PasswordManagerService : IPasswordManager
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public IEnumerable<ConnectionEntry> GetAllAvailableConnections()
        {
            log.Debug("GetAllAvailableConnections()");
            return ArsAndAdUsersOperations.GetAllAvailableConnections(true);
        }

        public IEnumerable<ConnectionEntry> GetAvailableConnectionsForUser(Guid userObjectGuid)
        {
            log.Debug("GetAvailableConnectionsForUser({0})", userObjectGuid);
            return ArsAndAdUsersOperations.GetAvailableConnectionsForUser(userObjectGuid, true);
        }

        public bool ResetPassword(Guid userObjectGuid, string newPassword, IEnumerable<ConnectionEntry> connections,
            out IDictionary<string, string> errors)
        {
            return ArsAndAdUsersOperations.ResetPassword(userObjectGuid, newPassword, connections, out errors);
        }

        public bool ChangePassword(Guid userObjectGuid, string oldPassword, string newPassword,
            IEnumerable<ConnectionEntry> connections, out IDictionary<string, string> errors)
        {
            return ArsAndAdUsersOperations.ChangePassword(userObjectGuid, oldPassword, newPassword, connections, out errors);
        }
    }
}
