using System.ServiceModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Non-persisted run status values.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public enum ExecutionStage
    {
        /// <summary>
        /// Run started
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Started,

        /// <summary>
        /// Workflow execution initialized
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Initialized,

        /// <summary>
        /// Run stopped
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Stopped,

        /// <summary>
        /// Run finished
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Finished,

        /// <summary>
        /// Run currently executing
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        InProgress,

        /// <summary>
        ///		Run Failed
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Failed
    }

    /// <summary>
    /// Service operation contract for monitoring execution of workflows and mappings.
    /// </summary>
    [ServiceContract(SessionMode = System.ServiceModel.SessionMode.Required,
        CallbackContract = typeof(IQcServiceMonitorCallback), Namespace = "QuickConnect")]
    public interface IQcServiceMonitor
    {
        /// <summary>
        /// Subscribes for monitoring execution
        /// </summary>
        [OperationContract(IsInitiating = true)]
        void StartMonitoring();

        /// <summary>
        /// Unsubscribes from monitoring execution
        /// </summary>
        [OperationContract(IsTerminating = true)]
        void StopMonitoring();
    }
}
