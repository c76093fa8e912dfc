using System;
using System.ServiceModel;
using NLog;


using NewUnifiedConnectorModel = Torritix.QuickConnect.UnifiedConnectorModel;
using NewServiceInternal = Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// One instance exists per client session, each with its own callback channel. Single
    /// concurrency covers only incoming service calls, not the thread-pool threads that push
    /// updates, so the callback channel is still guarded with a lock.
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true,
        InstanceContextMode = InstanceContextMode.PerSession,
        ConcurrencyMode = ConcurrencyMode.Single)]
    class QcServiceMonitor : NewServiceInternal.IQcServiceMonitor
#if QC53_CONTRACTS
        , JalneBex.ServiceModel.IQcServiceMonitor
#endif
    {
        #region Fields

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private ICommunicationObject commObj;
        private Action<DateTime, NewServiceInternal.WorkflowStatus> workflowStatusChangedDelegate;
        private Action<DateTime, NewServiceInternal.MappingStatus> mappingStatusChangedDelegate;
        private Action<DateTime, Int64, NewServiceInternal.QcCounterCollection> testModeMappingCountersChangedDelegate;

        #endregion

        #region Constructor...

        /// <summary>
        /// The current-version handlers are the default. The 5.3 StartMonitoring replaces them with
        /// converting handlers.
        /// </summary>
        public QcServiceMonitor()
        {
            workflowStatusChangedDelegate = OnWorkflowStatusChanged;
            mappingStatusChangedDelegate = OnMappingStatusChanged;
            testModeMappingCountersChangedDelegate = OnTestModeMappingCountersChanged;
        }

        #endregion

        #region Methods...

        public void StartMonitoring()
        {
            log.Debug("{");

            try
            {
                // Stopping first removes any earlier subscription, so calling Start twice never
                // leaves two handlers on the manager events. It also detaches the Closing handler
                // from any previous channel.
                StopMonitoring();

                lock (this)
                {
                    // The channel object implements both ICommunicationObject and the callback
                    // contract. That is why it can be stored here and later cast back to the
                    // callback interface.
                    commObj = (ICommunicationObject)OperationContext.Current.GetCallbackChannel<NewServiceInternal.IQcServiceMonitorCallback>();
                    // When the client channel closes, monitoring stops, so the shared managers no
                    // longer hold references to this session.
                    commObj.Closing += CommObjClosing;
                    // Opened here, not by the first push: Mono opens a callback channel on its first
                    // call, and a second push meanwhile failed ("not at created state") and was lost.
                    if (commObj.State == CommunicationState.Created) commObj.Open();
                }

                // Subscription happens only after the channel is stored, so the first event raised
                // already finds a channel to send to.
                Managers.ExecutionManager.WorkflowsExecutionProgress += ExecutionManager_WorkflowsExecutionProgress;
                Managers.ExecutionManager.MappingsExecutionProgress += ExecutionManager_MappingsExecutionProgress;
                Managers.ManualMappingManager.MappingCountersChanged += ManualMappingManager_MappingCountersChanged;
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void StopMonitoring()
        {
            log.Debug("{");

            try
            {
                // Removing a handler that was never added does nothing, so this is fine on a first
                // Start or a repeated Stop. Events are detached before the channel is cleared. Any
                // pushes already queued then see null and skip sending.
                Managers.ExecutionManager.WorkflowsExecutionProgress -= ExecutionManager_WorkflowsExecutionProgress;
                Managers.ExecutionManager.MappingsExecutionProgress -= ExecutionManager_MappingsExecutionProgress;
                Managers.ManualMappingManager.MappingCountersChanged -= ManualMappingManager_MappingCountersChanged;

                lock (this)
                {
                    if (commObj != null)
                    {
                        commObj.Closing -= CommObjClosing;
                        commObj = null;
                    }
                }
            }
            finally
            {
                log.Debug("}");
            }
        }

        private void CommObjClosing(object sender, EventArgs e)
        {
            log.Debug("{");
            try
            {
                // This runs from a channel event, so it must not depend on an OperationContext.
                StopMonitoring();
            }
            finally
            {
                log.Debug("}");
            }
        }

        private NewServiceInternal.IQcServiceMonitorCallback GetCallbackCommObj()
        {
            NewServiceInternal.IQcServiceMonitorCallback res = null;

            // Only the reference is read under the lock. The actual send happens outside it, so a
            // slow client cannot hold the lock against StopMonitoring.
            lock (this)
            {
                if (commObj != null)
                {
                    res = (NewServiceInternal.IQcServiceMonitorCallback)commObj;
                }
            }

            return res;
        }


        private void OnWorkflowStatusChanged(DateTime time, NewServiceInternal.WorkflowStatus status)
        {
            // These handlers run on thread-pool threads through BeginInvoke, and nothing calls
            // EndInvoke. Every exception must therefore be caught and logged here, or it would go
            // unobserved.
            try
            {
                NewServiceInternal.IQcServiceMonitorCallback queryCommObj = GetCallbackCommObj();
                // Null means monitoring was stopped after this update was queued, so the update is
                // dropped.
                if (queryCommObj != null)
                {
                    queryCommObj.WorkflowStatusChanged(time, status);
                }
            }
            catch (Exception ex)
            {
                log.WarnException("An error occurs during send a callback monitor message", ex);
            }
        }


        private void OnMappingStatusChanged(DateTime time, NewServiceInternal.MappingStatus status)
        {
            try
            {
                NewServiceInternal.IQcServiceMonitorCallback queryCommObj = GetCallbackCommObj();
                if (queryCommObj != null)
                {
                    queryCommObj.MappingStatusChanged(time, status);
                }
            }
            catch (Exception ex)
            {
                log.WarnException("An error occurs during send a callback monitor message", ex);
            }
        }


        private void OnTestModeMappingCountersChanged(DateTime time, long mappingRunId,
            NewServiceInternal.QcCounterCollection counters)
        {
            try
            {
                NewServiceInternal.IQcServiceMonitorCallback queryCommObj = GetCallbackCommObj();
                if (queryCommObj != null)
                {
                    queryCommObj.TestModeMappingCountersChanged(time, mappingRunId, counters);
                }
            }
            catch (Exception ex)
            {
                log.WarnException("An error occurs during send a callback monitor message", ex);
            }
        }


        private void ExecutionManager_WorkflowsExecutionProgress(object sender,
            Execution.WorkflowExecution.WorkflowExecutionProgressEventArgs e)
        {
            // BeginInvoke sends the update asynchronously, so the manager raising the event is
            // never blocked by a slow or faulted client. Because of this, updates may reach the
            // client out of order.
            workflowStatusChangedDelegate.BeginInvoke(e.Time, e.Status, null, null);
        }


        private void ExecutionManager_MappingsExecutionProgress(object sender,
            Execution.MappingExecution.MappingExecutionProgressEventArgs e)
        {
            mappingStatusChangedDelegate.BeginInvoke(e.Time, e.Status, null, null);
        }


        private void ManualMappingManager_MappingCountersChanged(object sender, MappingCountersChangedEventArgs e)
        {
            testModeMappingCountersChangedDelegate.BeginInvoke(e.Time, e.MappingRunId, e.Counters, null, null);
        }
        #endregion


#if QC53_CONTRACTS
        #region  QC 5.3 compatibility
        void JalneBex.ServiceModel.IQcServiceMonitor.StartMonitoring()
        {
            log.Debug("{");

            try
            {
                StopMonitoring();

                // The handlers are swapped before subscribing, so every event for this session
                // passes through the 5.3 converters.
                workflowStatusChangedDelegate = OnWorkflowStatusChanged53;
                mappingStatusChangedDelegate = OnMappingStatusChanged53;
                testModeMappingCountersChangedDelegate = OnTestModeMappingCountersChanged53;

                lock (this)
                {
                    // The channel is requested with the 5.3 callback contract, so
                    // GetCallbackCommObj53 can cast it back to that contract.
                    commObj = (ICommunicationObject)OperationContext.Current.GetCallbackChannel<JalneBex.ServiceModel.IQcServiceMonitorCallback>();
                    commObj.Closing += CommObjClosing;
                    if (commObj.State == CommunicationState.Created) commObj.Open();
                }

                Managers.ExecutionManager.WorkflowsExecutionProgress += ExecutionManager_WorkflowsExecutionProgress;
                Managers.ExecutionManager.MappingsExecutionProgress += ExecutionManager_MappingsExecutionProgress;
                Managers.ManualMappingManager.MappingCountersChanged += ManualMappingManager_MappingCountersChanged;
            }
            finally
            {
                log.Debug("}");
            }
        }



        private JalneBex.ServiceModel.IQcServiceMonitorCallback GetCallbackCommObj53()
        {
            JalneBex.ServiceModel.IQcServiceMonitorCallback res = null;

            lock (this)
            {
                if (commObj != null)
                {
                    res = (JalneBex.ServiceModel.IQcServiceMonitorCallback)commObj;
                }
            }
            return res;
        }


        private void OnWorkflowStatusChanged53(DateTime time, NewServiceInternal.WorkflowStatus status)
        {
            try
            {
                var queryCommObj = GetCallbackCommObj53();
                if (queryCommObj != null)
                {
                    // The status is converted to the 5.3 data type before sending. A conversion
                    // failure is caught and logged like a send failure.
                    queryCommObj.WorkflowStatusChanged(time, QC53Compatibility.QC53DataTransformation.ConvertTo53(status));
                }
            }
            catch (Exception ex)
            {
                log.WarnException("An error occurs during send a callback monitor message", ex);
            }
        }


        private void OnMappingStatusChanged53(DateTime time, NewServiceInternal.MappingStatus status)
        {
            try
            {
                var queryCommObj = GetCallbackCommObj53();
                if (queryCommObj != null)
                {
                    queryCommObj.MappingStatusChanged(time, QC53Compatibility.QC53DataTransformation.ConvertTo53(status));
                }
            }
            catch (Exception ex)
            {
                log.WarnException("An error occurs during send a callback monitor message", ex);
            }
        }


        private void OnTestModeMappingCountersChanged53(DateTime time, long mappingRunId,
            NewServiceInternal.QcCounterCollection counters)
        {
            try
            {
                var queryCommObj = GetCallbackCommObj53();
                if (queryCommObj != null)
                {
                    queryCommObj.TestModeMappingCountersChanged(time, mappingRunId, QC53Compatibility.QC53DataTransformation.ConvertTo53(counters));
                }
            }
            catch (Exception ex)
            {
                log.WarnException("An error occurs during send a callback monitor message", ex);
            }
        }
        #endregion
#endif
    }
}
