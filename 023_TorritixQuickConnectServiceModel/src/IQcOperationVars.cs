using System;
using System.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Provides access to the individual requests to connectors during a Delta Workflow step.
    /// </summary>
    public interface IQcOperationVars
    {
        /// <summary>
        /// Gets a Create request.
        /// </summary>
        ICreateRequest CreateRequest
        { get; }

        /// <summary>
        /// Gets a ModifyAttributes request.
        /// </summary>
        IModifyAttributesRequest ModifyAttributesRequest
        { get; }

        /// <summary>
        /// Gets a Move request.
        /// </summary>
        IMoveRequest MoveRequest
        { get; }

        /// <summary>
        /// Gets a Rename request.
        /// </summary>
        IRenameRequest RenameRequest
        { get; }

        /// <summary>
        /// Returns the deprovision action only if the current workflow step is for deprovisioning.
        /// </summary>
        Nullable<DeprovisionAction> DeprovisionAction
		{get;}
    }

    /// <summary>
    /// Provides access to the individual requests to connectors during a Password  Sync Workflow step.
    /// </summary>
    public interface IQcPasswordServiceOperationVars
    {
        /// <summary>
        /// Gets a decrytped version of the SourcePassword.
        /// </summary>
        string SourcePassword
        { get; }
    }
}
