namespace Torritix.QuickConnect.Server.Extensions
{
    /// <summary>
    /// Names of the variables passed to extensions. These strings are what extension code reads, so
    /// changing a value breaks existing extensions.
    /// </summary>
    static class WellKnownExtensionVarNames
    {
        #region Current Operation Related Extension Variables

        // Extensions can get source object the operation refers to from these variables
        public const string SourceObject = "srcObj";

        // Extensions can get target object the operation refers to from these variables
        public const string TargetObject = "dstObj";

        // For "Change Password" processing this is original password
        public const string SourcePassword = "srcPwd";

        // Most CREATE operations has these extension variables
        public const string CreateRequest = "createRequest";

        // Most MODIFY operations has these extension variables
        public const string ModifyAttributesRequest = "modifyAttributesRequest";

        // Only for MOVE operations
        public const string MoveRequest = "moveRequest";

        // Only for RENAME operations
        public const string RenameRequest = "renameRequest";

        // Only for DEPROVISION operations
        public const string DeprovisionAction = "deprovisionAction";

        #endregion

        #region Run Context Related Extension Variables

        // Extensions can get this variables if need extended data about connections
        public const string SourceConnection = "srcConnection";

        // Extensions can get this variables if need extended data about connections
        public const string TargetConnection = "dsConnection";

        #endregion

        #region Custom Log Row Details Related Extension Variables

        /// <summary>
        /// Variables used to fill in custom details on log rows.
        /// </summary>
        public const string WorkflowRunSummary = "workflowRunSummary";

        public const string WorkflowStepRunSummary = "workflowStepRunSummary";

        public const string WorkflowStepRunDetailsProvider = "workflowStepRunDetailsProvider";

        #endregion
    }
}
