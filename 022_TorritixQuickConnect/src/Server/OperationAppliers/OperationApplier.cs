namespace Torritix.QuickConnect.Server.OperationAppliers
{
    using System;

    using Torritix.QuickConnect.Server.Calculators;
    using Torritix.QuickConnect.Server.Extensions;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using NLog;

    /// <summary>
    /// Provides base implementation of Operation Applier.
    /// </summary>
    public abstract class OperationApplier
    {
        /// <summary>
        /// Shared logger for all appliers.
        /// </summary>
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private readonly ApplyOperationHelper helper;

        /// <summary>
        /// Initializes a new instance of the <see cref="OperationApplier" /> class.
        /// </summary>
        /// <param name="serviceId">The service id.</param>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="operationDetailsProvider">details provider for the current operation</param>
        /// <param name="sourceConnectionContext">The source connection context.</param>
        /// <param name="targetConnectionContext">The target connection context.</param>
        public OperationApplier(Guid serviceId, string serviceName, IOperationDetailsProvider operationDetailsProvider, ConnectionContext sourceConnectionContext, ConnectionContext targetConnectionContext)
        {
            // All appliers hand the real work to one helper built from the service and both
            // connection contexts.
            this.helper = new ApplyOperationHelper(serviceId, serviceName, operationDetailsProvider, sourceConnectionContext, targetConnectionContext);
        }

        /// <summary>
        /// Applies the operation.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="extensionCommandProcessor">The extension command processor.</param>
        /// <returns>
        /// Operation result.
        /// </returns>
        public virtual IOperationResult ApplyOperation(IOperation operation, QcExtensionCommandProcessor extensionCommandProcessor)
        {
            return this.helper.ApplyOperation(operation, extensionCommandProcessor);
        }
    }
}
