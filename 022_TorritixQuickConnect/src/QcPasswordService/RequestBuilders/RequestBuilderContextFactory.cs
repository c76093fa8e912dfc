/*
 * Resolves the configuration a PasswordSynchronizationRule refers to into a RequestBuilderContext.
 * It fetches the source Connection, the target Connection, the linked connections pair and, inside
 * that pair, the linked object types pair. These lookups run in that order, and the first one that
 * fails raises a Warning BuildingRequestStatus for the constructor's record and makes the method
 * return null. The source and target objects are left unset for RequestBuilder to fill in. One
 * factory is bound to one InputRecord and can build contexts for several rules.
 */
using ConfigManagers = Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using static Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.QcPasswordService.StatusManager;
using Torritix.QuickConnect.ServerCommon.Properties;
using DbManagers = Torritix.QuickConnect.QcProjects.DbManagers;
using static Torritix.QuickConnect.QcProjects.DbManagers;
using Torritix.QuickConnect.QcProjects.QcPasswordService;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.Server.ServiceEnvironments;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.QcPasswordService.RequestBuilders
{
    /// <summary>
    /// Creates the request builder context.
    /// </summary>
    internal class RequestBuilderContextFactory
    {
        /// <summary>
        /// Used only to tag warning statuses; none of its fields are read while resolving the rule.
        /// </summary>
        InputRecord inputRecord;
        ImmediateStatusManager<BuildingRequestStatus> statusManager;

        /// <summary>
        /// Initializes the <see cref="RequestBuilderContextFactory"/> instance.
        /// </summary>
        /// <param name="inputRecord">InputRecord which is inspected.</param>
        /// <param name="statusManager">statusManager used for signaling status events.</param>
        public RequestBuilderContextFactory(InputRecord inputRecord, ImmediateStatusManager<BuildingRequestStatus> statusManager)
        {
            this.inputRecord = inputRecord;
            this.statusManager = statusManager;
        }

        /// <summary>
        /// Creates <see cref="RequestBuilderContext"/> for PasswordSynchronizationRule.
        /// </summary>
        /// <param name="rule">PasswordSynchronizationRule for which we are creating context.</param>
        /// <returns>RequestBuilderContext instance</returns>
        public RequestBuilderContext CreateRequestBuilderContext(PasswordSynchronizationRule rule)
        {
            RequestBuilderContext context = new RequestBuilderContext();
            // The rule is stored before the checks run, but a partly filled context is discarded
            // whenever null is returned.
            context.Rule = rule;

            context.SourceConnection = ConnectionConfigManager.GetConnectionById(rule.SourceConnectionId);
            if (context.SourceConnection == null)
            {
                // Warnings here pass a null context, because the context is not complete yet.
                statusManager.RaiseEvent(new BuildingRequestStatus(
                    inputRecord, null, ErrorStrings.CanNotObtainSourceConnection, BuildingRequestStatus.BuildingRequestStatusType.Warning));
                return null;
            }

            context.TargetConnection = ConnectionConfigManager.GetConnectionById(rule.TargetConnectionId);
            if (context.TargetConnection == null)
            {
                statusManager.RaiseEvent(new BuildingRequestStatus(
                    inputRecord, null, ErrorStrings.CanNotObtainTargetConnection, BuildingRequestStatus.BuildingRequestStatusType.Warning));
                return null;
            }

            // The pair is used only to reach its LinkedObjectTypePairs; the context does not keep
            // it.
            LinkedConnectionsPair pair = LinkedConnectionsPairConfigManager.GetLinkedConnectionsPairById(rule.LinkedConnectionsPairId);
            if (pair == null)
            {
                statusManager.RaiseEvent(new BuildingRequestStatus(
                    inputRecord, null, ErrorStrings.CanNotObtainLinkedConnectionPair, BuildingRequestStatus.BuildingRequestStatusType.Warning));
                return null;
            }

            LinkedObjectTypesPair linkedObjectTypesPair;
            // An absent key and a key mapped to null are both treated as missing and reported with
            // the same message.
            if (!pair.LinkedObjectTypePairs.TryGetValue(rule.LinkedObjectTypesPairId, out linkedObjectTypesPair) ||
                linkedObjectTypesPair == null)
            {
                statusManager.RaiseEvent(new BuildingRequestStatus(
                    inputRecord, null, ErrorStrings.CanNotObtainLinkedObjectTypePair, BuildingRequestStatus.BuildingRequestStatusType.Warning));
                return null;
            }

            context.LinkedObjectTypesPair = linkedObjectTypesPair;
            return context;
        }
    }
}
