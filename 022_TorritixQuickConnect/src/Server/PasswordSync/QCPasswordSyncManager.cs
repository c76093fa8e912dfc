/*
 * Sets or resets an object's password by sending an update request through the object's connector.
 * SetObjectPassword requires the old password, and ResetObjectPassword passes null for it; both go
 * through ModifyObjectPassword. That method loads the connection, checks that password sync is
 * enabled, and finds the connector's password configuration for the object type. It then builds a
 * replace update carrying the new password and, if given, the old one, and sends it over a
 * connector connection that is closed afterwards. Null arguments throw; any later failure is
 * caught, logged and returned as false with its message in errorMessage.
 */
using System;
using NLog;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.ConfigurationManagers;
using Torritix.QuickConnect.Server;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModelPublic;

namespace Torritix.QuickConnect.Server.PasswordSync
{
    internal class QCPasswordSyncManager : IQCPasswordSyncManager
    {
        private static readonly NLog.Logger log = LogManager.GetCurrentClassLogger();

        public bool SetObjectPassword(QCObjectEntry qcObject, string oldPassword, string newPassword, out string errorMessage)
        {
            // Null is refused here because ModifyObjectPassword reads a null old password as a
            // reset with no old-password attribute.
            if (oldPassword == null)
            {
                throw new ArgumentNullException("oldPassword");
            }

            return ModifyObjectPassword(qcObject, oldPassword, newPassword, out errorMessage);
        }

        public bool ResetObjectPassword(QCObjectEntry qcObject, string newPassword, out string errorMessage)
        {
            return ModifyObjectPassword(qcObject, null, newPassword, out errorMessage);
        }

        private static bool ModifyObjectPassword(QCObjectEntry qcObject, string oldPassword, string newPassword, out string errorMessage)
        {
            if (qcObject == null)
            {
                throw new ArgumentNullException("qcObject");
            }

            if (newPassword == null)
            {
                throw new ArgumentNullException("newPassword");
            }

            // Cleared so a successful call leaves it null; the catch below overwrites it on
            // failure.
            errorMessage = null;

            var connectionId = qcObject.ConnectionId;

            string message;
            try
            {
                Connection connection = ConfigManagers.ConnectionConfigManager.GetConnectionById(connectionId);

                // These checks throw plain exceptions so that the catch below turns them into a
                // false result with a message.
                if (!connection.PasswordSyncOptions.IsPasswordSyncEnabled)
                {
                    message = "Password sync is disabled for this connection!";

                    throw new Exception(message);
                }

                var connectorId = connection.ConnectorId;
                var connector = Providers.LocalConnectorProvider.GetConnectorInfoById(connectorId);

                if (connector == null)
                {
                    message = "Connector information is not found!";

                    throw new Exception(message);
                }

                var objectType = qcObject.ObjectEntry.ObjectType;
                PasswordConfigurationEntry pwdConfiguration;

                // Example: an object type missing from PasswordsConfiguration fails here, before
                // any connector connection is opened.
                if (!connector.PasswordsConfiguration.TryGetValue(objectType, out pwdConfiguration))
                {
                    message = "Connector information doesn't contain a password configuration for the required object!";

                    throw new Exception(message);
                }

                var request = RequestFactory.CreateUpdateRequest();
                var updateRequest = request.AsUpdateRequest();

                // build request
                // add a password
                var pwdAttrName = pwdConfiguration.PwdAttr;
                // Replace sets the password attribute to exactly the single new value.
                updateRequest.Attributes.Add(new QcAttributeModification(pwdAttrName, QcAttributeType.String, new[] { newPassword }, QcAttributeOperation.Replace));

                // add an old password
                if (oldPassword != null)
                {
                    var oldPwdAttrName = pwdConfiguration.OldPwdAttr;
                    updateRequest.Attributes.Add(new QcAttributeModification(oldPwdAttrName, QcAttributeType.String, new[] { oldPassword }, QcAttributeOperation.Replace));
                }

                var entry = qcObject.ObjectEntry;
                var connectorConnection = Providers.QcConnectorConnectionProvider.GetConnection(connection);

                try
                {
                    connectorConnection.Open();

                    // Id attributes are assigned only when the connector supports it and the
                    // connection defines some; Modify receives them either way.
                    if (connectorConnection.IsSupportedIInitialization && connection.UniqueIdAttributes.Count != 0)
                    {
                        connectorConnection.IdAttributes = connection.UniqueIdAttributes;
                    }
                    
                    connectorConnection.Modify(entry, request, connection.UniqueIdAttributes);
                }
                finally
                {
                    // Close runs even when Open or Modify throws, and the exception still reaches
                    // the outer catch.
                    connectorConnection.Close();
                }
                
                return true;
            }
            catch (Exception ex)
            {
                message = Utils.BuildExceptionMessage(ex);

                log.WarnException(message, ex);

                errorMessage = message;
            }

            return false;
        }
    }
} 
