using System.Windows;


namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Holds all QC well known vars. (Wrapper class)
    /// </summary>
    public interface IQcWellKnownVars
    {
        /// <summary>
        /// QC Common Vars instance.
        /// </summary>
        IQcCommonVars CommonVars { get; }

        /// <summary>
        /// QC Operation Vars instance.
        /// </summary>
        IQcOperationVars OperationVars { get; }

        /// <summary>
        /// QC Password Vars instance.
        /// </summary>
        IQcPasswordServiceOperationVars PasswordServiceVars { get; }

        /// <summary>
        /// QC Workflow Vars instance.
        /// </summary>
        IQcWorkflowVars WorkflowVars { get; }
    }
}
