using Torritix.QuickConnect.Server.Calculators;
using Torritix.QuickConnect.Server.ServiceEnvironments;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using System;

namespace Torritix.QuickConnect.Server.Extensions
{
    /// <summary>
    /// Contains extension variables specific to particular operation.
    /// </summary>
    internal class OperationExtensionVars
    {
        /// <summary>
        /// Each description pairs a variable name that extensions use with a typed slot in the
        /// value container; the names are part of the contract with extensions, so renaming one
        /// breaks scripts that read it.
        /// </summary>
        private ExtensionVarDescription<SystemEntry> sourceObject =
            ExtensionVarDescription<SystemEntry>.Create("srcObj");
        private ExtensionVarDescription<SystemEntry> targetObject =
            ExtensionVarDescription<SystemEntry>.Create("dstObj");
        private ExtensionVarDescription<QcConnection> sourceConnection =
            ExtensionVarDescription<QcConnection>.Create("srcConnection");
        private ExtensionVarDescription<QcConnection> targetConnection =
            ExtensionVarDescription<QcConnection>.Create("dsConnection");
        private ExtensionVarDescription<ICreateRequest> createRequest =
            ExtensionVarDescription<ICreateRequest>.Create("createRequest");
        private ExtensionVarDescription<IModifyAttributesRequest> modifyAttributesRequest =
            ExtensionVarDescription<IModifyAttributesRequest>.Create("modifyAttributesRequest");
        private ExtensionVarDescription<IMoveRequest> moveRequest =
            ExtensionVarDescription<IMoveRequest>.Create("moveRequest");
        private ExtensionVarDescription<IRenameRequest> renameRequest =
            ExtensionVarDescription<IRenameRequest>.Create("renameRequest");
        private ExtensionVarDescription<DeprovisionAction?> deprovisionAction =
            ExtensionVarDescription<DeprovisionAction?>.Create("deprovisionAction");
        
        /// <summary>
        /// Holds only the variables set in the constructor; a getter for a variable never set
        /// returns whatever the container yields for a missing value.
        /// </summary>
        private ExtensionVarValueContainer values = new ExtensionVarValueContainer();


        /// <summary>
        /// Initializes a new instance of the <see cref="OperationExtensionVars"/> class.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="sourceConnectionContext">The source connection context. May be null!</param>
        /// <param name="targetConnectionContext">The target connection context. May be null!</param>
        public OperationExtensionVars(IOperation operation, ConnectionContext sourceConnectionContext, ConnectionContext targetConnectionContext)
        {
            // Source and target objects are stored unconditionally, even when the operation leaves
            // them null.
            values.SetValue(sourceObject, operation.SourceObject);
            values.SetValue(targetObject, operation.TargetObject);

            // Operations without a request expose none of the request variables, so the request
            // getters then return nothing set.
            if (operation.OperationRequest != null)
                SetRequest(operation.OperationRequest);

            // Connection variables are set only when a context is supplied, because either context
            // may be null.
            if (sourceConnectionContext != null)
                values.SetValue(sourceConnection, new ExtensionQcConnection(sourceConnectionContext));

            if (targetConnectionContext != null)
                values.SetValue(targetConnection, new ExtensionQcConnection(targetConnectionContext));
        }

        /// <summary>
        /// Gets the source object.
        /// </summary>
        /// <value>
        /// The source object.
        /// </value>
        public SystemEntry SourceObject
        {
            get { return values.GetValue(sourceObject); }
        }

        /// <summary>
        /// Gets the target object.
        /// </summary>
        /// <value>
        /// The target object.
        /// </value>
        public SystemEntry TargetObject
        {
            get { return values.GetValue(targetObject); }
        }

        /// <summary>
        /// Gets the source connection cache.
        /// </summary>
        /// <value>
        /// The source connection cache.
        /// </value>
        public QcConnection SourceConnectionCache
        {
            get { return values.GetValue(sourceConnection); }
        }

        /// <summary>
        /// Gets the target connection cache.
        /// </summary>
        /// <value>
        /// The target connection cache.
        /// </value>
        public QcConnection TargetConnectionCache
        {
            get { return values.GetValue(targetConnection); }
        }

        /// <summary>
        /// Gets the create request.
        /// </summary>
        /// <value>
        /// The create request.
        /// </value>
        public ICreateRequest CreateRequest
        {
            get { return values.GetValue(createRequest); }
        }

        /// <summary>
        /// Gets the modify attributes request.
        /// </summary>
        /// <value>
        /// The modify attributes request.
        /// </value>
        public IModifyAttributesRequest ModifyAttributesRequest
        {
            get { return values.GetValue(modifyAttributesRequest); }
        }

        /// <summary>
        /// Gets the move request.
        /// </summary>
        /// <value>
        /// The move request.
        /// </value>
        public IMoveRequest MoveRequest
        {
            get { return values.GetValue(moveRequest); }
        }

        /// <summary>
        /// Gets the rename request.
        /// </summary>
        /// <value>
        /// The rename request.
        /// </value>
        public IRenameRequest RenameRequest
        {
            get { return values.GetValue(renameRequest); }
        }

        /// <summary>
        /// Gets the deprovision action.
        /// </summary>
        /// <value>
        /// The deprovision action.
        /// </value>
        public DeprovisionAction? DeprovisionAction
        {
            get { return values.GetValue(deprovisionAction); }
        }

        /// <summary>
        /// Maps one request onto several views: an update or deprovision request can appear at the
        /// same time as a modify, move and rename request, each set only when that part of the
        /// request is present.
        /// </summary>
        private void SetRequest(Request request)
        {
            // Request types not listed here set no request variables.
            switch (request.Type)
            {
                case RequestType.Provision:
                    values.SetValue(createRequest, request.AsProvisionRequest());
                    break;

                case RequestType.Update:
                    var updateRequest = request.AsUpdateRequest();

                    // An update with no attributes is not exposed as a modify request, so
                    // extensions can test the variable for presence instead of checking the count.
                    if (updateRequest.Attributes.Count > 0)
                        values.SetValue(modifyAttributesRequest, updateRequest);

                    // A move is exposed only when a parent path is given; an empty path counts as
                    // no move.
                    if (!String.IsNullOrEmpty(updateRequest.ParentPath))
                        values.SetValue(moveRequest, updateRequest);

                    // A rename is exposed when either a new name or any alternative name is given,
                    // so a request with only alternative names still counts as a rename.
                    if (!String.IsNullOrEmpty(updateRequest.Name) || updateRequest.AlternativeNames.Count > 0)
                        values.SetValue(renameRequest, updateRequest);
                    break;

                case RequestType.Deprovision:
                    var deprovisionRequest = request.AsDeprovisionRequest();
                    // The deprovision action is always set for a deprovision request, even when no
                    // other part of it is present.
                    values.SetValue(deprovisionAction, deprovisionRequest.DeprovisionActionType);

                    // Deprovision uses the same presence rules as update for attributes, move and
                    // rename.
                    if (deprovisionRequest.Attributes.Count > 0)
                        values.SetValue(modifyAttributesRequest, deprovisionRequest);

                    if (!String.IsNullOrEmpty(deprovisionRequest.ParentPath))
                        values.SetValue(moveRequest, deprovisionRequest);

                    if (!String.IsNullOrEmpty(deprovisionRequest.Name) || deprovisionRequest.AlternativeNames.Count > 0)
                        values.SetValue(renameRequest, deprovisionRequest);
                    break;
            }
        }
    }
}
