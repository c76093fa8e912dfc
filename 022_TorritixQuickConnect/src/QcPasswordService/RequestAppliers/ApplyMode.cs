/*
 * Defines the outcomes the request applier can give a single pending password operation, one class
 * per situation, all reporting through the shared RequestApplierContext. The applier picks a mode
 * for each operation and calls Apply with that operation's processor. The no-connection, no-rule
 * and no-mapping modes mark the operation failed, delete it at once and report one status. The
 * can-not-establish-connection mode instead goes through OnOperationFail, which keeps the
 * operation for a later retry or deletes it once its retry limit is reached.
 */
using System;
using Torritix.QuickConnect.QcPasswordService.StatusManager;
using Torritix.QuickConnect.QcProjects.QcPasswordService;
using Torritix.QuickConnect.ServerCommon.Properties;
using NLog;

namespace Torritix.QuickConnect.QcPasswordService.RequestAppliers
{
    /// <summary>
    /// Apply mode.
    /// </summary>
    abstract class ApplyMode
    {
        /// <summary>
        /// Gets the applier context.
        /// </summary>
        /// <value>The applier context.</value>
        public RequestApplierContext Context { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplyMode"/> class.
        /// </summary>
        /// <param name="context">The applier context.</param>
        public ApplyMode(RequestApplierContext context)
        {
            Context = context;
        }

        /// <summary>
        /// Applies the specified operation processor.
        /// </summary>
        /// <param name="operationProcessor">The operation processor.</param>
        public abstract void Apply(IOperationProcessor operationProcessor);

        /// <summary>
        /// Called when operation failed.
        /// </summary>
        /// <param name="operationProcessor">The operation processor.</param>
        /// <param name="errorMessage">Error message.</param>
        public void OnOperationFail(IOperationProcessor operationProcessor, string errorMessage)
        {
            // Reads Context.Rule and Context.TargetConnection, so it can only be used once a rule
            // has been found for the operation. The applier reaches modes that call it only after
            // that check.
            var operatoin = operationProcessor.Operation;
            // The applier has already raised the operation's RetryCount for this pass, so the
            // logged count includes the current attempt.
            log.Debug("Retry count '{0}' of '{1}' for operation: {2}({3})", operatoin.RetryCount, Context.Rule.RetryCount, operatoin.TargetObject.Name, Context.TargetConnection.Name);

            // Report status manager (current run) about operation failed.
            Context.StatusManager.OnItem(new ApplyRequestStatus(operatoin, Context, errorMessage));

            // Check for retries
            if (Context.Rule.RetryCount != 0 && operatoin.RetryCount >= Context.Rule.RetryCount)
            {
                // The failure is reported before this check, so an operation deleted here produces
                // two statuses: the failure itself, then the retry-limit message. A rule
                // RetryCount of zero skips deletion, so such operations are retried without limit.
                // Example: with a limit of 3, the third failing pass raises the count to 3, 3 >= 3
                // holds and the operation is deleted.
                log.Debug("Retry count for password synchronization has exceeded and synchronization request will be deleted: {0}({1})", operatoin.TargetObject.Name, Context.TargetConnection.Name);
                operationProcessor.DeleteOperation();

                // Report exceeded retries.
                string message = string.Format(ErrorStrings.RetryCountExceeded);
                Context.StatusManager.OnItem(new ApplyRequestStatus(operatoin, Context, message));
            }
            else
            {
                // Below the limit the operation is saved, not deleted, so it stays pending and a
                // later run picks it up again.
                operationProcessor.SaveOperationResult();
            }
        }

        private static readonly Logger log = LogManager.GetCurrentClassLogger();
    }

    // ---------------------------------------------------------------------------------------------

    /// <summary>
    /// No connection apply mode.
    /// </summary>
    class NoConnectionApplyMode : ApplyMode
    {
        /// <summary>
        /// Kept because Context.TargetConnection is null whenever this mode is chosen, so the log
        /// and the error message use this id instead of a connection name.
        /// </summary>
        private Guid connectionId;

        public NoConnectionApplyMode(RequestApplierContext context, Guid connectionId)
            : base(context)
        {
        this.connectionId = connectionId;
        }

        public override void Apply(IOperationProcessor operationProcessor)
        {
            var operation = operationProcessor.Operation;

            log.Debug("There is no such connection to perform password operation (connection='{0}', object='{1}'). Password operation will be deleted.",
                connectionId.ToString(), operation.TargetObject.Name);

            // Process the password operation. 
            operation.IsFailed = true;
            // OnOperationFail is not used here because it reads Context.TargetConnection.Name and
            // Context.Rule, which are unavailable in this case. Deletion is immediate, and no
            // retry limit applies. IsFailed is set first so the status built from the operation
            // carries the failed flag.
            operationProcessor.DeleteOperation();

            // Report status manager (current run) about operation failed.
            string errorMessage = string.Format(ErrorStrings.NoConnectionForPasswordOperation, connectionId);
            Context.StatusManager.OnItem(new ApplyRequestStatus(operation, Context, errorMessage));
        }

        private static readonly Logger log = LogManager.GetCurrentClassLogger();
    }

    // ---------------------------------------------------------------------------------------------

    /// <summary>
    /// Can not establish connection apply mode.
    /// </summary>
    class CanNotEstablishConnectionApplyMode : ApplyMode
    {
        /// <summary>
        /// Message built from the exception the applier recorded while obtaining the target
        /// connector.
        /// </summary>
        private string errorMessage;

        public CanNotEstablishConnectionApplyMode(RequestApplierContext context, string errorMessage)
            : base(context)
        {
            this.errorMessage = errorMessage;
        }

        public override void Apply(IOperationProcessor operationProcessor)
        {
            var operation = operationProcessor.Operation;

            log.Debug("no connection available to perform password operation (system='{0}', " +
                "object='{1}'({2}))",
                Context.TargetConnection.Name, operation.TargetObject.Name,
                operation.TargetObjectId.ToString());

            // Process the operation
            operation.IsFailed = true;
            // Unlike the other modes, this one goes through OnOperationFail. An unreachable
            // connection therefore leads to retries up to the rule's limit, not to immediate
            // deletion.
            string message = string.Format(ErrorStrings.CanNotEstablishConnectionForPasswordOperation, errorMessage);
            OnOperationFail(operationProcessor, message);
        }

        private static readonly Logger log = LogManager.GetCurrentClassLogger();
    }

    // ---------------------------------------------------------------------------------------------

    /// <summary>
    /// No rule apply mode.
    /// </summary>
    class NoRuleApplyMode : ApplyMode
    {
        public NoRuleApplyMode(RequestApplierContext context)
            : base(context)
        {
        }

        public override void Apply(IOperationProcessor operationProcessor)
        {
            var operation = operationProcessor.Operation;

            log.Debug("PasswordRule from '{0}' to '{1}'({2}) is not found and synchronization " +
                "request will be deleted",
                operation.SourceConnectionId, operation.TargetConnectionId,
                Context.TargetConnection.Name);

            // Process the password operation. 
            operation.IsFailed = true;
            // Context.Rule is null when this mode is chosen, so retry handling through
            // OnOperationFail cannot be used and the operation is deleted outright.
            operationProcessor.DeleteOperation();

            // Report status manager (current run) about operation failed.
            string errorMessage = string.Format(ErrorStrings.NoRuleForPasswordOperation);
            Context.StatusManager.OnItem(new ApplyRequestStatus(operation, Context, errorMessage));
        }

        private static readonly Logger log = LogManager.GetCurrentClassLogger();
    }

    // ---------------------------------------------------------------------------------------------

    /// <summary>
    /// No mapping apply mode.
    /// </summary>
    class NoMappingApplyMode : ApplyMode
    {
        public NoMappingApplyMode(RequestApplierContext context)
            : base(context)
        {
        }

        public override void Apply(IOperationProcessor operationProcessor)
        {
            var operation = operationProcessor.Operation;

            log.Debug("No mapping found for '{0}'({1}) from {2} and '{3}'({4}) from {5}, " +
                "synchronization request will be deleted",
                operation.SourceObject.Name, operation.SourceObjectId.ToString(),
                operation.SourceConnectionId.ToString(), operation.TargetObject.Name,
                operation.TargetObjectId.ToString(), operation.TargetConnectionId.ToString());

            // Process the password operation. 
            operation.IsFailed = true;
            // MakeMappingContext or RefreshPasswordOperation has already reported a more specific
            // status for this operation before this mode is chosen. The operation therefore ends
            // up with that status plus this one.
            operationProcessor.DeleteOperation();

            // Report status manager (current run) about operation failed.
            string errorMessage = string.Format(ErrorStrings.NoMappingForPasswordOperation);
            Context.StatusManager.OnItem(new ApplyRequestStatus(operation, Context, errorMessage));
        }

        private static readonly Logger log = LogManager.GetCurrentClassLogger();
    }
}
