/*
 * Serves password-manager lookups through two service contracts. The internal contract calls
 * ArsAndAdUsersOperations directly, and the explicit JalneBex contract converts its inputs and
 * results with QC53DataTransformation around the same calls. Each session gets its own instance,
 * and its calls run one at a time.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ServiceModel;
using NLog;

using Torritix.QuickConnect.Server;
using Torritix.QuickConnect.Server.QC53Compatibility;

using static Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;

using ServiceModel = Torritix.QuickConnect.ServiceModel;
using ServiceModelInternal = Torritix.QuickConnect.ServiceModel.Internal;
using ServiceContracts = JalneBex.ServiceModel;

using UnifiedConnectorModel = Torritix.QuickConnect.UnifiedConnectorModel;
using QuestUnifiedConnectorModel = JalneBex.ConnectorModel;

namespace Torritix.QuickConnect.Server
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true, InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
    class QcDataProvider : ServiceModelInternal.IQcDataProvider, ServiceContracts.IQcDataProvider
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Passes false, so every linked target is listed, including targets without password sync;
        /// the debug braces bracket the call even when it throws.
        /// </summary>
        public IEnumerable<ServiceModelInternal.ConnectionEntry> GetAllAvailableConnections()
        {
            log.Debug("{");
            try
            {
                IEnumerable<ServiceModelInternal.ConnectionEntry> systems = ArsAndAdUsersOperations.GetAllAvailableConnections(false);
                return systems;
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Any exception, such as one from a malformed entry id, is logged at debug level and
        /// turned into null, so callers cannot tell an error apart from an unmapped user.
        /// </summary>
        public UnifiedConnectorModel.SystemEntry GetMappedObject(Guid objectGuid, ServiceModelInternal.ConnectionEntry connectedSystem)
        {
            try
            {
                Guid sourceConnectionId;
                UnifiedConnectorModel.SystemEntry sourceObject;

                return ArsAndAdUsersOperations.GetMappedObject(objectGuid, connectedSystem, out sourceObject, out sourceConnectionId);
            }
            catch (Exception ex)
            {
                log.DebugException("Error!", ex);
                return null;
            }
        }

        #region IQcDataProvider Members

        IEnumerable<JalneBex.ServiceModel.DataContracts.PasswordManagerContracts.ConnectionEntry> ServiceContracts.IQcDataProvider.GetAllAvailableConnections()
        {
            // ToArray runs the lookup and the conversion before returning instead of handing back
            // a lazy sequence.
            return GetAllAvailableConnections()
                .Select(con => QC53DataTransformation.ConvertTo53(con))
                .ToArray();
        }

        QuestUnifiedConnectorModel.SystemEntry ServiceContracts.IQcDataProvider.GetMappedObject(
            Guid objectGuid, JalneBex.ServiceModel.DataContracts.PasswordManagerContracts.ConnectionEntry connectedSystem)
        {
            // The entry is converted from the older contract type and the result converted back; a
            // null result goes to ConvertTo53 unchanged.
            return QC53DataTransformation.ConvertTo53(
                GetMappedObject(objectGuid, QC53DataTransformation.ConvertFrom53(connectedSystem)));
        }

        #endregion
    }
}
