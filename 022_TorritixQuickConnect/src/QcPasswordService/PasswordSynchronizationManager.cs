/*
 * Password synchronization runs here: an incoming password is encrypted and saved as an input
 * record, a queued worker builds requests from the stored records, and two more workers apply new
 * requests and retry failed ones. Status events from the builder and applier managers are logged,
 * saved as history, forwarded to this class's own subscribers, and used to start the next stage. A
 * committed build queues the applying of new requests, and an applier item that completes with
 * errors queues a failed-request pass for that applier's connection. Create an instance, feed it
 * through SaveIncomingRequest or EnqueueSynchronization, and call Close when done.
 */
using System;
using Torritix.QuickConnect.EventLogging;
using Torritix.QuickConnect.Common.LongOperation;
using Torritix.QuickConnect.QcPasswordService.RequestBuilders;
using Torritix.QuickConnect.QcPasswordService.RequestAppliers;
using Torritix.QuickConnect.QcPasswordService.StatusManager;
using Torritix.QuickConnect.ServiceModel.Internal;
using Managers = Torritix.QuickConnect.Server.Managers;
using Providers = Torritix.QuickConnect.Server.Providers;
using static Torritix.QuickConnect.Server.Managers;
using static Torritix.QuickConnect.Server.Providers;
using Torritix.QuickConnect.QcProjects.QcPasswordService;
using Torritix.QuickConnect.QcProjects.Exceptions;
using Torritix.QuickConnect.Server.OperationAppliers;
using DbManagers = Torritix.QuickConnect.QcProjects.DbManagers;
using static Torritix.QuickConnect.QcProjects.DbManagers;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.ServerCommon.Properties;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.Server.ServiceEnvironments;

namespace Torritix.QuickConnect.QcPasswordService
{
    class PasswordSynchronizationManager
    {        
        /// <summary>
        /// Raised with each building status forwarded from the builder manager, and directly by
        /// SaveIncomingRequest once an incoming password is registered.
        /// </summary>
        public event TypedEventHandler<PasswordSynchronizationManager,BuildingRequestStatus> PasswordRequestProcessingEvent;
        /// <summary>
        /// Raised with each applier status forwarded from the applier manager.
        /// </summary>
        public event TypedEventHandler<PasswordSynchronizationManager,ApplyRequestStatus> PasswordApplyingEvent;

        /// <summary>
        /// Both apply strategies are built over the same applier manager, so every status that
        /// applier raises reaches the handlers below. The build worker is bound to BuildRequests
        /// once, while the two apply workers take a new operation on each append.
        /// </summary>
        public PasswordSynchronizationManager()
        {
            requestBuilderManager = new RequestBuilders.RequestBuilderManager();
            requestApplierManager = new RequestAppliers.RequestApplierManager();
            applyNewRequestStrategy = new ApplyNewRequestStrategy(requestApplierManager);
            applyFailedRequestStrategy = new ApplyFailedRequestStrategy(requestApplierManager);
            buildRequestWorker = new QueuedActionWorker(new NoArgLongOperation(BuildRequests));
            applyNewRequestWorker = new QueuedActionWorkerForDifferentOperation();
            applyFailedRequestWorker = new QueuedActionWorkerForDifferentOperation();

            // Builder statuses are logged, checked for a commit that should start applying, and
            // forwarded to PasswordRequestProcessingEvent.
            requestBuilderManager.StatusChanged += new TypedEventHandler<RequestBuilders.RequestBuilderManager, StatusManager.BuildingRequestStatus>(LogRequestBuilderHandler);
            requestBuilderManager.StatusChanged += new TypedEventHandler<RequestBuilders.RequestBuilderManager,BuildingRequestStatus>(ListenRequestBuilderHandler);
            requestBuilderManager.StatusChanged += new TypedEventHandler<RequestBuilders.RequestBuilderManager,StatusManager.BuildingRequestStatus>(RaisePasswordRequestProcessingEventHandler);

            // Each applier status is written to sync history, logged and forwarded. Per-item
            // statuses are watched separately to schedule retries of failed requests.
            requestApplierManager.StatusChanged += new TypedEventHandler<RequestAppliers.RequestApplier, ApplyRequestStatus>(SaveOperationHistoryHandler);
            requestApplierManager.StatusChanged += new TypedEventHandler<RequestAppliers.RequestApplier, ApplyRequestStatus>(LogRequestApplierHandler);
            requestApplierManager.StatusChanged += new TypedEventHandler<RequestAppliers.RequestApplier,StatusManager.ApplyRequestStatus>(RaisePasswordApplyingEventHandler);
            requestApplierManager.ItemStatusChanged += new TypedEventHandler<RequestAppliers.RequestApplier,ItemStatus<ApplyRequestStatus>>(FailedRequestsHandler);
        }

        /// <summary>
        /// Queues one full pass. Building goes on the build worker, applying new requests on its
        /// own worker, and the failed-request worker gets a normal retry followed by a forced
        /// retry, appended in that order.
        /// </summary>
        public void EnqueueSynchronization()
        {
	        buildRequestWorker.AppendWorkQueue();
            applyNewRequestWorker.AppendWorkQueue(new NoArgLongOperation(applyNewRequestStrategy.ApplyRequests));
            applyFailedRequestWorker.AppendWorkQueue(new NoArgLongOperation(applyFailedRequestStrategy.ApplyRequests));
            applyFailedRequestWorker.AppendWorkQueue(new NoArgLongOperation(applyFailedRequestStrategy.ForceApplyRequests));
        }

        /// <summary>
        /// Exceptions from storage or encryption reach the caller, because only a finally block
        /// surrounds the work. The password itself is kept out of the debug line.
        /// </summary>
        public void SaveIncomingRequest(DateTime utcTime, String id, string objectType, string password, Guid connectionId)
        {
            log.Debug("{");
            try
            {
                log.Debug("Incoming password request: utcTime='{0}', connectionId='{1}', objectId='{2}', objectType='{3}'", utcTime, connectionId, id, objectType);

                InputRecord ir = new InputRecord();
                ir.UtcTime = utcTime;
                ir.ObjectId = id;
                ir.ObjectType = objectType;
                ir.ConnectionId = connectionId;
                ir.ServiceId = ServiceEnvironment.Instance.ServiceId;
                // Only the Base64 form from the shared encryption is stored in the input record,
                // never the plain password.
                ir.Password = ServiceEnvironment.Instance.SharedEncryption.EncryptToBase64String(password);
                DbManagers.PasswordStorageManager.SaveInputRecord(ir);

                // No builder context exists yet, so it is passed as null. This status is raised
                // straight to subscribers and does not pass through the builder manager's
                // handlers.
                BuildingRequestStatus status = new BuildingRequestStatus(ir, null, ErrorStrings.IncomingPasswordRequestRegistered);
                StatusManagerUtils.SendEvent(PasswordRequestProcessingEvent, this, new StatusEventArgs<BuildingRequestStatus>(DateTime.Now, status));

                // Queues a build so that the record just saved gets turned into requests.
                buildRequestWorker.AppendWorkQueue();
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Dispose all resources.
        /// </summary>
        public void Close()
        {
            // The workers are closed before the failed-request strategy and the applier manager
            // that their queued operations call into.
            buildRequestWorker.Close();
            applyNewRequestWorker.Close();
            applyFailedRequestWorker.Close();
            applyFailedRequestStrategy.Close();
            requestApplierManager.Close();
        }
				
        #region Private methods

        /// <summary>
        /// Runs on the build worker. Any exception is logged and swallowed, so a failed pass does
        /// not escape into the worker. A database that is not configured counts only as a warning.
        /// </summary>
        private void BuildRequests(LongOperation lo)
        {
            try
            {
                requestBuilderManager.AsLongOperation(requestBuilderManager.BuildRequests).Execute(lo);
            }
            catch (DbNotConfiguredException ex)
            {
                log.WarnException("DB is not configured currently", ex);
            }
            catch (Exception ex)
            {
                log.ErrorException(String.Empty, ex);
            }
        }
				
	    /// <summary>
	    /// Only a Commited building status queues the applying of new requests; every other status
	    /// type is ignored.
	    /// </summary>
	    private void ListenRequestBuilderHandler(RequestBuilders.RequestBuilderManager sender, StatusManager.StatusEventArgs<BuildingRequestStatus> args)
        {
            try
            {
                if (args.Status.StatusType == BuildingRequestStatus.BuildingRequestStatusType.Commited)
                {
                    applyNewRequestWorker.AppendWorkQueue(new NoArgLongOperation(applyNewRequestStrategy.ApplyRequests));
                }
            }
            catch (Exception ex)
            {
                log.ErrorException(String.Empty, ex);
            }   
	    }

        /// <summary>
        /// Turns the operation entry and its error message into a history entry and saves it with
        /// an empty details provider. Errors are logged here rather than passed back to the applier
        /// manager that raised the event.
        /// </summary>
        private void SaveOperationHistoryHandler(RequestAppliers.RequestApplier sender,
                StatusManager.StatusEventArgs<StatusManager.ApplyRequestStatus> args)
        {
            try
            {
                PasswordOperationHistoryEntry entry = PasswordServiceUtils.ConvertPasswordOperationToHistoryEntry(
                                                                            args.Status.PasswordOperationEntry,args.Status.ErrorMessage);
                SyncHistoryManager.SaveOperationResult(entry, EmptyOperationDetailsProvider.Instance);
            }
            catch (Exception ex)
            {
                log.ErrorException(String.Empty, ex);
            }
        }

	    /// <summary>
	    /// Queues a retry only for the connection of the applier that raised the status. For
	    /// example, Complete true with Errors 2 queues ApplyRequests with sender.ConnectionId,
	    /// while Errors 0 or an incomplete item queues nothing.
	    /// </summary>
	    private void FailedRequestsHandler(RequestAppliers.RequestApplier sender, StatusManager.StatusEventArgs<ItemStatus<ApplyRequestStatus>> args)
	    {
            try
            {
                if (args.Status.Complete && args.Status.Errors > 0)
                {
                    applyFailedRequestWorker.AppendWorkQueue(new OneArgLongOperation<Guid>(applyFailedRequestStrategy.ApplyRequests, sender.ConnectionId));
                }
            }
            catch (Exception ex)
            {
                log.ErrorException(String.Empty, ex);
            }   
	    }

        /// <summary>
        /// Writes the status details, the input record id and the formatted builder context at
        /// debug level.
        /// </summary>
        private void LogRequestBuilderHandler(RequestBuilders.RequestBuilderManager sender, StatusManager.StatusEventArgs<StatusManager.BuildingRequestStatus> args)
	    {
	        try
	        {
	            log.Debug("RequestBuilder event: {0}; InputRecordId: '{1}' Context: {2}", args.Status.Details, args.Status.InputRecord.Id, GetBuilderContextString(args.Status));
	        }
	        catch (Exception ex)
	        {
	            log.ErrorException(String.Empty, ex);
	        }
	    }

        /// <summary>
        /// Combines the error message with the context string and the operation string from the
        /// helpers below.
        /// </summary>
        private void LogRequestApplierHandler(RequestAppliers.RequestApplier sender, StatusManager.StatusEventArgs<ApplyRequestStatus> args)
	    {
	        try
	        {
                log.Debug("RequestApplier event: errorMessage={0}; Context: {1}; Operation: {2}", 
                            args.Status.ErrorMessage, GetAppierContextString(args.Status), GetAppierOperationString(args.Status));
	        }
	        catch (Exception ex)
	        {
	            log.ErrorException(String.Empty, ex);
	        }
	    }

        /// <summary>
        /// Passes the original args on with this manager as sender, so subscribers see the
        /// applier's own timestamp and status.
        /// </summary>
        private void RaisePasswordApplyingEventHandler(RequestAppliers.RequestApplier sender, StatusManager.StatusEventArgs<StatusManager.ApplyRequestStatus> args)
        {
            StatusManagerUtils.SendEvent(PasswordApplyingEvent, this, args);
        }

        private void RaisePasswordRequestProcessingEventHandler(RequestBuilders.RequestBuilderManager sender, StatusManager.StatusEventArgs<StatusManager.BuildingRequestStatus> args)
        {
            StatusManagerUtils.SendEvent(PasswordRequestProcessingEvent, this, args);
        }
		
        #endregion

        #region Private calculate functions

        /// <summary>
        /// Builds a single line such as sourceConn='A'(id) sourceObject=... targetConn='B'(id)
        /// targetObject=.... A missing source object falls back to the input record's ObjectId and
        /// ObjectType, and then to &lt;unknown&gt;. With no context at all the result is just
        /// &lt;unknown&gt;.
        /// </summary>
        private String GetBuilderContextString(StatusManager.BuildingRequestStatus status)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            RequestBuilders.RequestBuilderContext context = status.Context;
            if (context != null)
            {
                sb.AppendFormat("sourceConn='{0}'({1}) ", context.SourceConnection.Name, context.SourceConnection.Id);
                if (context.SouceObject != null)
                {
                    // The anchor comes from the source object and the source connection's unique
                    // id attributes; the target line below does the same with the target
                    // connection.
                    sb.AppendFormat("sourceObject='{0}'({1})[{2}] ", context.SouceObject.Name, AnchorBuilder.CreateAnchor(context.SouceObject, context.SourceConnection.UniqueIdAttributes), context.SouceObject.ObjectType);
                }
                else if (status.InputRecord != null)
                {
                    sb.AppendFormat("sourceObject='{0}'[{1}] ", status.InputRecord.ObjectId, status.InputRecord.ObjectType);
                }
                else
                {
                    sb.Append("sourceObject=<unknown> ");
                }
                sb.AppendFormat("targetConn='{0}'({1}) ", context.TargetConnection.Name, context.TargetConnection.Id);
                if (context.TargetObject != null)
                {
                    sb.AppendFormat("targetObject='{0}'({1})[{2}] ", context.TargetObject.Name, AnchorBuilder.CreateAnchor(context.TargetObject, context.TargetConnection.UniqueIdAttributes), context.TargetObject.ObjectType);
                }
                else
                {
                    sb.Append("targetObject=<unknown> ");
                }
            }
            else
            {
                sb.Append("<unknown>");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Only the target connection name is reported. When a context is present but has no target
        /// connection, the result is an empty string rather than &lt;unknown&gt;.
        /// </summary>
        private String GetAppierContextString(StatusManager.ApplyRequestStatus status)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            RequestAppliers.RequestApplierContext context = status.Context;
            if (context != null)
            {
                if (context.TargetConnection != null)
                {
                    sb.AppendFormat("targetConn='{0}' ", context.TargetConnection.Name);
                }
            }
            else
            {
                sb.Append("<unknown>");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Ids, times, input id, failure flag and retry count are always printed for an entry.
        /// Object names and types appear only when those objects are set, and applyTime only when
        /// it has a value.
        /// </summary>
        private String GetAppierOperationString(StatusManager.ApplyRequestStatus status)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            PasswordOperationEntry entry = status.PasswordOperationEntry;
            if (entry != null)
            {
                sb.AppendFormat("serviceId='{0}' ", entry.ServiceId);
                sb.AppendFormat("sourceConnId='{0}' ", entry.SourceConnectionId);
                if (entry.SourceObject != null)
                {
                    sb.AppendFormat("sourceObject='{0}'({1})[{2}] ", entry.SourceObject.Name, entry.SourceObjectId.ToString(), entry.SourceObject.ObjectType);
                }
                sb.AppendFormat("targetConnId='{0}' ", entry.TargetConnectionId);
                if (entry.TargetObject != null)
                {
                    sb.AppendFormat("targetObject='{0}'({1})[{2}] ", entry.TargetObject.Name, entry.TargetObjectId.ToString(), entry.TargetObject.ObjectType);
                }
                sb.AppendFormat("originalUtcTime='{0}' ", entry.OriginalUtcTime);
                if(entry.ApplyTime.HasValue)
                    sb.AppendFormat("applyTime='{0}' ", entry.ApplyTime.ToString());
                sb.AppendFormat("inputId='{0}' ", entry.InputId);
                sb.AppendFormat("isFailed='{0}' ", entry.IsFailed);
                sb.AppendFormat("retryCount='{0}' ", entry.RetryCount);
            }
            else
            {
                sb.Append("<unknown>");
            }

            return sb.ToString();
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Created once in the constructor and shared by the workers, the strategies and the event
        /// handlers.
        /// </summary>
        private RequestBuilders.RequestBuilderManager requestBuilderManager;
        private RequestAppliers.RequestApplierManager requestApplierManager;

        private ApplyNewRequestStrategy applyNewRequestStrategy;
        private ApplyFailedRequestStrategy applyFailedRequestStrategy;

	    /// <summary>
	    /// The build worker is appended to without arguments because its operation is fixed. The
	    /// other two workers get an operation on each append.
	    /// </summary>
	    private QueuedActionWorker buildRequestWorker;
	    private QueuedActionWorkerForDifferentOperation applyNewRequestWorker;
	    private QueuedActionWorkerForDifferentOperation applyFailedRequestWorker;

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        #endregion
    }
}
