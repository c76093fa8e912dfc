/*
 * Turns pending password input records into stored password operations, handling one record per
 * transaction. BuildRequestsImpl loops: it gets the next pending record processor for this
 * service, stops when none is returned or the long operation asks to stop, and saves the password
 * hash to the connector space. For each rule configured for the record's source connection, it
 * then builds a request through a context and a builder and saves any resulting operation.
 * Afterwards the input record is deleted and the processor committed. Status events are raised at
 * each stage and forwarded to StatusChanged subscribers.
 */
using System;
using System.Linq;
using NLog;
using Torritix.QuickConnect.Common.LongOperation;
using Torritix.QuickConnect.QcPasswordService.StatusManager;
using Torritix.QuickConnect.QcProjects;
using Torritix.QuickConnect.QcProjects.QcPasswordService;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServerCommon.Properties;

namespace Torritix.QuickConnect.QcPasswordService.RequestBuilders
{
    internal class RequestBuilderManager : INoArgLongOperationSupport
    {
        public event TypedEventHandler<RequestBuilderManager, BuildingRequestStatus> StatusChanged;

        public RequestBuilderManager()
        {
            // Pairs BuildRequests with BuildRequestsImpl in the same container that
            // AsLongOperation uses.
            loContainer.AddNoArgOperation(BuildRequests, BuildRequestsImpl);
        }

        public void BuildRequests()
        {
            // Runs the loop synchronously with a new LongOperation that no other code here can
            // signal.
            BuildRequestsImpl(new LongOperation());
        }

        public LongOperation AsLongOperation(Action action)
        {
            return loContainer.AsLongOperation(action);
        }

        private void BuildRequestsImpl(LongOperation lo)
        {
            log.Debug("{");

            try
            {
                var statusManager = new ImmediateStatusManager<BuildingRequestStatus>(RaiseStatusEvent);

                var passwordConfiguration = Server.Managers.PasswordConfigurationManager.PasswordConfiguration;

                // Each pass handles one record; the using block disposes the processor on break or
                // exception too.
                while (true)
                {
                    using (var iRecordProcessor = DbManagers.PasswordStorageManager.GetPendingInputRecordProcessor(Server.ServiceEnvironments.ServiceEnvironment.Instance.ServiceId))
                    {
                        if (iRecordProcessor == null)
                        {
                            break;
                        }

                        // This check comes after a processor is obtained, so on stop that record
                        // is disposed without DeleteInputRecord or Commit.
                        if (lo.ShouldStop)
                        {
                            break;
                        }

                        InputRecord inputRecord = iRecordProcessor.InputRecord;

                        statusManager.RaiseEvent(new BuildingRequestStatus(inputRecord, null, ErrorStrings.StartProcessingInputRecord));

                        // The hash is saved before rule lookup, so it is stored even when no rules
                        // apply.
                        PasswordServiceUtils.SavePwdHashToConnectorSpace(inputRecord.ConnectionId, inputRecord.ObjectId, inputRecord.ObjectType, inputRecord.Password, inputRecord.UtcTime);

                        var ruleMap = passwordConfiguration.GetConfigurationForSourceConnection(inputRecord.ConnectionId);

                        // With no rules the record is still deleted and committed below, so it is
                        // only warned about, not retried.
                        if (ruleMap == null || ruleMap.Count == 0)
                        {
                            statusManager.RaiseEvent(new BuildingRequestStatus(inputRecord, null, ErrorStrings.NoPwdRules, BuildingRequestStatus.BuildingRequestStatusType.Warning));
                        }
                        else
                        {
                            var requestBuilderContextFactory = new RequestBuilderContextFactory(inputRecord, statusManager);

                            // Each ruleMap value is a collection of rules; SelectMany flattens
                            // them so every rule for this source connection is tried in turn.
                            foreach (var rule in ruleMap.Values.SelectMany(rr => rr))
                            {
                                var requestBuilderContext = requestBuilderContextFactory.CreateRequestBuilderContext(rule);                            

                                // A null context skips only this rule; the remaining rules still
                                // run.
                                if (requestBuilderContext == null)
                                {
                                    continue;
                                }

                                var requestBuilder = RequestBuilderFactory.CreateRequestBuilder(requestBuilderContext, statusManager);

                                var passwordOperationEntry = requestBuilder.BuildRequest(inputRecord);

                                // A builder may return no operation, in which case nothing is
                                // saved or reported for that rule.
                                if (passwordOperationEntry != null)
                                {
                                    iRecordProcessor.SavePasswordOperation(passwordOperationEntry);

                                    statusManager.RaiseEvent(new BuildingRequestStatus(inputRecord, requestBuilderContext, ErrorStrings.PasswordRequestWasCreated));
                                }
                            }
                        }

                        // The deletion and the saved operations are committed together; an
                        // exception before Commit skips it and propagates out of the loop.
                        iRecordProcessor.DeleteInputRecord();

                        iRecordProcessor.Commit();

                        statusManager.RaiseEvent(new BuildingRequestStatus(inputRecord, null, ErrorStrings.PasswordRequestHasBeenProcessed, BuildingRequestStatus.BuildingRequestStatusType.Commited));
                    }
                }
            }
            finally
            {
                log.Debug("}");
            }
        }

        private void RaiseStatusEvent(StatusEventArgs<BuildingRequestStatus> args)
        {
            StatusManagerUtils.SendEvent(StatusChanged, this, args);
        }

        private static readonly NLog.Logger log = LogManager.GetCurrentClassLogger();
        private readonly NoArgLongOperationContainer loContainer = new NoArgLongOperationContainer();
    }
}
