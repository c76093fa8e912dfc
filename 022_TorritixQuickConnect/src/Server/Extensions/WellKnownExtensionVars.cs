/*
 * Gathers the variables handed to extensions into one read-only view, built from one of four
 * providers: password service, operation, system entry or workflow step. Each constructor reads
 * the provider's values once and stores them in the nested holder classes, so the view does not
 * track the provider afterwards. A constructor fills only the groups its provider can supply.
 * Every group it leaves out stays null, so an extension must check a group for null before reading
 * its members.
 */
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.Extensions
{
    /// <summary>
    /// Implementation of the IQcWellKnownVars Interface.
    /// </summary>
    internal class WellKnownExtensionVars : IQcWellKnownVars
    {
        /// <summary>
        /// Each of these stays null unless the chosen constructor assigns it; the parameterless
        /// constructor assigns none of them.
        /// </summary>
        private CommonVarsImpl commonVars;
        private OperationVarsImpl operationVars;
        private PasswordServiceVarsImpl passwordServiceVars;
        private WorkflowVarsImpl workflowVars;

        public WellKnownExtensionVars()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WellKnownExtensionVars"/> class.
        /// </summary>
        /// <param name="vars">Extension variable provider.</param>
        public WellKnownExtensionVars(PasswordServiceExtensionVars vars)
        {
            // Both connection caches may be null here, because OperationExtensionVars only sets
            // them when a connection context was given.
            commonVars = new CommonVarsImpl(vars.SourceObject, vars.TargetObject, vars.SourceConnectionCache, vars.TargetConnectionCache);
            passwordServiceVars = new PasswordServiceVarsImpl(vars.SourcePassword);
            // The password service exposes only the attribute-modification request, so the create,
            // move, rename and deprovision slots are passed as null.
            operationVars = new OperationVarsImpl(null, vars.ModifyAttributesRequest, null, null, null);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WellKnownExtensionVars"/> class.
        /// </summary>
        /// <param name="vars">Extension variable provider.</param>
        public WellKnownExtensionVars(OperationExtensionVars vars)
        {
            commonVars = new CommonVarsImpl(vars.SourceObject, vars.TargetObject, vars.SourceConnectionCache, vars.TargetConnectionCache);
            // Each value comes from how OperationExtensionVars split the request. For example, an
            // Update with two attributes, a ParentPath and an empty Name with no alternative names
            // gives ModifyAttributesRequest and MoveRequest (both the same update request), while
            // RenameRequest, CreateRequest and DeprovisionAction are null.
            operationVars = new OperationVarsImpl(vars.CreateRequest, vars.ModifyAttributesRequest, vars.MoveRequest, vars.RenameRequest, vars.DeprovisionAction);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WellKnownExtensionVars"/> class.
        /// </summary>
        /// <param name="vars">Extension variable provider.</param>
        public WellKnownExtensionVars(SystemEntryExtensionVars vars)
        {
            // A system entry supplies only a source object, so no target or connections are
            // available.
            commonVars = new CommonVarsImpl(vars.SourceObject, null, null, null);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WellKnownExtensionVars" /> class.
        /// </summary>
        /// <param name="vars">Extension variable provider.</param>
        public WellKnownExtensionVars(WorkflowStepVars vars)
        {
            // Workflow steps have connections but no objects, so both object slots are null.
            commonVars = new CommonVarsImpl(null, null, vars.SourceConnectionCache, vars.TargetConnectionCache);
            workflowVars = new WorkflowVarsImpl(vars.WorkflowRunSummary, vars.WorkflowStepRunSummary, vars.WorkflowStepRunDetailsProvider);
        }


        /// <summary>
        /// Returns null when the view was built with the parameterless constructor.
        /// </summary>
        public IQcCommonVars CommonVars { get { return commonVars; } }

        public IQcOperationVars OperationVars { get { return operationVars; } }

        /// <summary>
        /// Non-null only when the view was built from PasswordServiceExtensionVars.
        /// </summary>
        public IQcPasswordServiceOperationVars PasswordServiceVars { get { return passwordServiceVars; } }

        /// <summary>
        /// Non-null only when the view was built from WorkflowStepVars.
        /// </summary>
        public IQcWorkflowVars WorkflowVars { get { return workflowVars; } }

        #region IQc...Vars Implementation

        /// <summary>
        /// Holds the values passed at construction and gives no way to change them afterwards.
        /// </summary>
        private class CommonVarsImpl : IQcCommonVars
        {
            public UnifiedConnectorModel.SystemEntry SourceObject { get; private set; }
            public UnifiedConnectorModel.SystemEntry TargetObject { get; private set; }
            public QcConnection SourceConnection { get; private set; }
            public QcConnection TargetConnection { get; private set; }

            public CommonVarsImpl(UnifiedConnectorModel.SystemEntry sourceObject, UnifiedConnectorModel.SystemEntry targetObject, QcConnection sourceConnection, QcConnection targetConnection)
            {
                SourceObject = sourceObject;
                TargetObject = targetObject;
                SourceConnection = sourceConnection;
                TargetConnection = targetConnection;
            }
        }

        private class OperationVarsImpl : IQcOperationVars
        {
            public ICreateRequest CreateRequest { get; private set; }
            public IModifyAttributesRequest ModifyAttributesRequest { get; private set; }
            public IMoveRequest MoveRequest { get; private set; }
            public IRenameRequest RenameRequest { get; private set; }
            /// <summary>
            /// Stays null for every request type except Deprovision, since only that case sets a
            /// value in OperationExtensionVars.
            /// </summary>
            public DeprovisionAction? DeprovisionAction { get; private set; }

            public OperationVarsImpl(ICreateRequest createRequest, IModifyAttributesRequest modifyAttributesRequest, IMoveRequest moveRequest, IRenameRequest renameRequest, DeprovisionAction? deprovisionAction)
            {
                CreateRequest = createRequest;
                ModifyAttributesRequest = modifyAttributesRequest;
                MoveRequest = moveRequest;
                RenameRequest = renameRequest;
                DeprovisionAction = deprovisionAction;
            }
        }

        private class PasswordServiceVarsImpl : IQcPasswordServiceOperationVars
        {
            /// <summary>
            /// Holds the password string exactly as the provider gave it.
            /// </summary>
            public string SourcePassword { get; private set; }

            public PasswordServiceVarsImpl(string sourcePassword)
            {
                SourcePassword = sourcePassword;
            }
        }

        /// <summary>
        /// Keeps the run summary, the step summary and the details provider together for one
        /// workflow step.
        /// </summary>
        private class WorkflowVarsImpl : IQcWorkflowVars
        {
            public QcWorkflowRunSummary WorkflowRunSummary { get; private set; }
            public QcWorkflowStepRunSummary WorkflowStepRunSummary { get; private set; }
            public QcWorkflowStepRunDetailsProvider WorkflowStepRunDetailsProvider { get; private set; }

            public WorkflowVarsImpl(QcWorkflowRunSummary workflowRunSummary, QcWorkflowStepRunSummary workflowStepRunSummary, QcWorkflowStepRunDetailsProvider workflowStepRunDetailsProvider)
            {
                WorkflowRunSummary = workflowRunSummary;
                WorkflowStepRunSummary = workflowStepRunSummary;
                WorkflowStepRunDetailsProvider = workflowStepRunDetailsProvider;
            }
        }

        #endregion
    }
}
