using System;
using System.ServiceModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Callback contract for monitoring workflow and mapping execution.
    /// </summary>
    public interface IQcServiceMonitorCallback
    {
        /// <summary>
        /// Sends periodic notifications of the workflow execution status change
        /// </summary>
        /// <param name="time">Event time</param>
        /// <param name="status">Object containing workflow execution status information</param>
        [OperationContract(IsOneWay = true, Name = "WorkflowStatusChanged")]
        void WorkflowStatusChanged(DateTime time, WorkflowStatus status);

        /// <summary>
        /// Sends periodic notifications of the mapping execution status change
        /// </summary>
        /// <param name="time">Event time</param>
        /// <param name="status">Object containing mapping execution status information</param>
        [OperationContract(IsOneWay = true, Name = "MappingStatusChanged")]
        void MappingStatusChanged(DateTime time, MappingStatus status);

        /// <summary>
        /// Sends periodic notifications when the test mode mapping counters are changed
        /// </summary>
        /// <param name="time">Event time</param>
        /// <param name="mappingRunId">Mapping run id</param>
        /// <param name="counters">Counters</param>
        [OperationContract(IsOneWay = true, Name = "TestModeMappingCountersChanged")]
        void TestModeMappingCountersChanged(DateTime time, long mappingRunId, QcCounterCollection counters);
    }
}
