/*
 * Holds shared helpers for the password service. One turns a password operation into a history
 * entry stamped with the running service's identity. The other stores an MD5 hash of an encoded
 * password in the connection's connector space. Both read ServiceEnvironment.Instance, so the
 * service environment must be set up before either is called.
 */
using System;
using NLog;
using DbManagers = Torritix.QuickConnect.QcProjects.DbManagers;
using static Torritix.QuickConnect.QcProjects.DbManagers;
using Torritix.QuickConnect.Server.ServiceEnvironments;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.QcPasswordService
{
    static class PasswordServiceUtils
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Converts a password operation to history entry.
        /// </summary>
        /// <param name="operation">Password operation.</param>
        /// <param name="errorMessage">Error message.</param>
        /// <returns>Password operation history entry.</returns>
        public static PasswordOperationHistoryEntry ConvertPasswordOperationToHistoryEntry(PasswordOperationEntry operation, string errorMessage)
        {
            // The request applier sets ApplyTime just before applying; an operation with no
            // ApplyTime takes the local time of this call instead. ServiceName is filled from the
            // computer name, not from a service name.
            var result = new PasswordOperationHistoryEntry
                {
                    InputId = operation.InputId,
                    OriginalUtcTime = operation.OriginalUtcTime,
                    OperationTime = operation.ApplyTime ?? DateTime.Now,
                    IsFailed = operation.IsFailed,
                    ErrorMessage = errorMessage,
                    SourceConnectionId = operation.SourceConnectionId,
                    SourceObject = operation.SourceObject,
                    SourceObjectId = operation.SourceObjectId,
                    TargetConnectionId = operation.TargetConnectionId,
                    TargetObject = operation.TargetObject,
                    TargetObjectId = operation.TargetObjectId,
                    OperationRequest = operation.OperationRequest,
                    ServiceId = ServiceEnvironment.Instance.ServiceInstanceInfo.ServiceId,
                    ServiceName = ServiceEnvironment.Instance.ServiceInstanceInfo.ComputerName
                };

            return result;
        }

        public static void SavePwdHashToConnectorSpace(Guid connectionId, string objectId, string objectType, string encodedPwd, DateTime utcTime)
        {
            var connectorSpace = ConnectorSpaceManager.GetConnectorSpace(connectionId, false);
            // A missing connector space is not an error here: the hash is simply not saved, and
            // only a debug line records it.
            if (connectorSpace == null)
            {
                log.Debug("No ConnectorSpace for connection {0} found. Can't save pwd hash.", connectionId);
                return;
            }

            // Only the hash of the encoded password is passed to the connector space, never the
            // encoded value itself.
            var md5Hash = ServiceEnvironment.Instance.SharedEncryption.CreateMD5Hash(encodedPwd);
            connectorSpace.SetPwdHash(objectId, objectType, md5Hash, utcTime, true);
        }
    }
}
