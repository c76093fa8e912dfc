namespace Torritix.QuickConnect.EventLogging
{
    /// <summary>
    /// This enum contains resource message IDs of strings defined in the message resource file.
    /// </summary>
    internal enum MessageIds
    {
        /// <summary>
        /// Service is started.
        /// </summary>
        ServiceStarted = 1001,

        /// <summary>
        /// Service is stopped.
        /// </summary>
        ServiceStopped = 1002,

        /// <summary>
        /// Service has successfully connected to ARS.
        /// </summary>
        ServiceConnectedToARS = 1003,

        /// <summary>
        /// Service failed to connect to ARS.
        /// </summary>
        ServiceFailedToConnectToARS = 1004,

        /// <summary>
        /// Service connected to SQL.
        /// </summary>
        ServiceConnectedToSQL = 1005,

        /// <summary>
        /// Service failed to connect to SQL.
        /// </summary>
        ServiceFailedToConnectToSQL = 1006,

        /// <summary>
        /// A critical error occurred on start.
        /// </summary>
        CriticalErrorOnServiceStartOccurred = 1007,

        /// <summary>
        /// Workflow execution started.
        /// </summary>
        WorkflowExecutionStarted = 1008,

        /// <summary>
        /// Summary of workflow execution.
        /// </summary>
        WorkflowExecutionSummary = 1009,

        /// <summary>
        /// Workflow Execution was failed.
        /// </summary>
        WorkflowExecutionFailed = 1010,

        /// <summary>
        /// Updating of object failed.
        /// </summary>
        ObjectUpdateFailed = 10111,

        /// <summary>
        /// Provisioning of the object failed.
        /// </summary>
        ObjectProvisionFailed = 10112,

        /// <summary>
        /// Deprovisioning of the object failed.
        /// </summary>
        ObjectDeprovisionFailed = 10113,

        /// <summary>
        /// Mapping execution started.
        /// </summary>
        MappingExecutionStarted = 1012,

        /// <summary>
        /// Summary of mapping execution.
        /// </summary>
        MappingExecutionSummary = 1015,

        /// <summary>
        /// Mapping execution was failed.
        /// </summary>
        MappingExecutionFailed = 1016,

        /// <summary>
        /// Ambiguity type 1 occurred for an object.
        /// </summary>
        AmbiguityType1OccurredForAnObject = 10151,

        /// <summary>
        /// Ambiguity type 2 occurred for an object.
        /// </summary>
        AmbiguityType2OccurredForAnObject = 10152,

        /// <summary>
        /// Object updated.
        /// </summary>
        ObjectUpdated = 10161,

        /// <summary>
        /// Object provisioned.
        /// </summary>
        ObjectProvisioned = 10162,

        /// <summary>
        /// Object deprovisioned.
        /// </summary>
        ObjectDeprovisioned = 10163,

        /// <summary>
        /// Object mapping was moved manually.
        /// </summary>
        ObjectMoved = 10164,

        /// <summary>
        /// Object automatically mapped.
        /// </summary>
        ObjectMapped = 10171,

        /// <summary>
        /// Object manually mapped.
        /// </summary>
        ObjectMappedManually = 10172,

        /// <summary>
        /// Object mapping was cleared.
        /// </summary>
        ObjectMappingCleared = 10181,

        /// <summary>
        /// Object was unmapped manually.
        /// </summary>
        ObjectUnmappedManually = 10182,

        /// <summary>
        /// Member added to group.
        /// </summary>
        MemberAddedToGroup = 10191,

        /// <summary>
        /// Member removed from group.
        /// </summary>
        MemberRemovedFromGroup = 10192,

        /// <summary>
        /// User password set.
        /// </summary>
        UserPasswordSet = 10201,

        /// <summary>
        /// User password changed.
        /// </summary>
        UserPasswordChanged = 10202,

        /// <summary>
        /// User password set failed. Captured on AD side.
        /// </summary>
        UserPasswordSetFailed = 10203,

        /// <summary>
        /// User password change failed. Captured on AD side.
        /// </summary>
        UserPasswordChangeFailed = 10204,

        /// <summary>
        /// Object password set. Client for ARS info message.
        /// </summary>
        ObjectPasswordSet = 10205,

        /// <summary>
        /// Object password set failed. Client for ARS error message.
        /// </summary>
        ObjectPasswordSetFailed = 10206,

        /// <summary>
        /// Processing incoming object password informational message.
        /// </summary>
        ProcessingIncomingObjectPasswordInfo = 10207,

        /// <summary>
        /// Processing incoming object password warning message.
        /// </summary>
        ProcessingIncomingObjectPasswordWarning = 10208,

        /// <summary>
        /// Step execution summary.
        /// </summary>
        StepExecutionSummary = 1023,

        /// <summary>
        /// The step execution failed.
        /// </summary>
        StepExecutionFailed = 1024,

        /// <summary>
        /// ClearSync history delete process started.
        /// </summary>
        ClearSyncHistoryStartedInfo = 10231,

        /// <summary>
        /// ClearSync history delete process finished.
        /// </summary>
        ClearSyncHistoryFinishedInfo = 10232,

        /// <summary>
        /// ClearSync history delete process is failed.
        /// </summary>
        ClearSyncHistoryFailed = 10233,
		
		/// <summary>
        /// Capture agent service started message
        /// </summary>
        CaptureAgentServiceStarted = 10301,

        /// <summary>
        /// Capture agent service stopped message
        /// </summary>
        CaptureAgentServiceStopped = 10302,

        /// <summary>
        /// Capture agent service critical error on start message
        /// </summary>
        CaptureAgentServiceCriticalErrorOnServiceStartOccurred = 10303,
		
		/// <summary>
        /// Capture agent connection point selected
        /// </summary>
        CaptureAgentConnectionPointSelected = 10304,

        /// <summary>
        /// Capture agent connection point skipped
        /// </summary>
        CaptureAgentConnectionPointSkipped = 10305,
		
		/// <summary>
        /// Capture agent password processing
        /// </summary>
        CaptureAgentProcessingPassword = 10306,
		
	    /// <summary>
        /// Capture agent password processing failed
        /// </summary>
        CaptureAgentProcessingPasswordFailed = 10307,
		
		/// <summary>
        /// Capture agent password hash change
        /// </summary>
        CaptureAgentPasswordHashManagerOperation = 10308,
		
		/// <summary>
        /// Capture agent password hash change failed
        /// </summary>
        CaptureAgentPasswordHashManagerOperationFailed = 10309,
		
	    /// <summary>
        /// Capture agent sid history operation
        /// </summary>
        CaptureAgentSidHistoryOperation = 10310,
		
		/// <summary>
        /// Capture agent sid history failed
        /// </summary>
        CaptureAgentSidHistoryOperationFailed = 10311
		}
}
