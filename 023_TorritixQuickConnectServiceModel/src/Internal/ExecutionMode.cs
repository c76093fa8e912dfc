// File : ExecutionMode.cs
// Desc : QC ExecutionMode define


namespace Torritix.QuickConnect.ServiceModel.Internal
{
    ///<summary>
    /// operations to be run in Execute mode
    ///</summary>
    public enum ExecutionMode
    {
        ///<summary>
        /// test mode : In this mode changes are not applied
        ///</summary>
        TestMode,
        ///<summary>
        ///  Executing : In this mode change are applied to the system
        ///</summary>
        ApplyChanges,
        ///<summary>
        /// Both test mode and executing
        ///</summary>
        Full
    }
}
