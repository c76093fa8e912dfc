/*
 * Declares a duplex WCF contract: a client opens a session with StartMonitoring and then receives
 * workflow and mapping status changes and counter changes through the callback interface until
 * StopMonitoring ends the session.
 */
using System;
using System.ServiceModel;
using JalneBex.Counters;
using JalneBex.Execution.Statuses;

namespace JalneBex.ServiceModel
{
    [ServiceContract(CallbackContract = typeof(IQcServiceMonitorCallback), Namespace = "QcService.IQcServiceMonitor", SessionMode = SessionMode.Required)]
    public interface IQcServiceMonitor
    {
        [OperationContract(IsInitiating = true)]
        void StartMonitoring();

        /// <summary>
        /// IsTerminating closes the session after this call, so later calls on the same proxy fail.
        /// </summary>
        [OperationContract(IsTerminating = true)]
        void StopMonitoring();
    }

    public interface IQcServiceMonitorCallback
    {
        [OperationContract(Name = "WorkflowStatusChanged", IsOneWay = true)]
        void WorkflowStatusChanged(DateTime time, WorkflowStatus status);

        [OperationContract(Name = "MappingStatusChanged", IsOneWay = true)]
        void MappingStatusChanged(DateTime time, MappingStatus status);
        
        [OperationContract(Name = "TestModeMappingCountersChanged", IsOneWay = true)]
        void TestModeMappingCountersChanged(DateTime time, long mappingRunId, QcCounterCollection counters);
    }
}
