using Torritix.QuickConnect.Server.Calculators;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using System;


namespace Torritix.QuickConnect.Server.Extensions
{
    /// <summary>
    /// Contains extension variables specific to password service.
    /// </summary>
    internal class PasswordServiceExtensionVars
    {
        /// <summary>
        /// Operation variables are built and held here so the password service shares the same
        /// presence rules and connection wrapping.
        /// </summary>
        private OperationExtensionVars operationExtensionVars;

        /// <summary>
        /// Exposed to extensions under the name "srcPwd".
        /// </summary>
        private ExtensionVarDescription<String> sourcePassword =
            ExtensionVarDescription<String>.Create("srcPwd");

        private ExtensionVarValueContainer values = new ExtensionVarValueContainer();

        /// <summary>
        /// Initializes a new instance of the <see cref="PasswordServiceExtensionVars"/> class.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="sourceConnectionContext">The source connection context. May be null!</param>
        /// <param name="targetConnectionContext">The target connection context. May be null!</param>
        /// <param name="sourcePassword">The source password.</param>
        public PasswordServiceExtensionVars(IOperation operation, ConnectionContext sourceConnectionContext, ConnectionContext targetConnectionContext, String sourcePassword)
        {
            // Either connection context may be null; the operation variables then leave that
            // connection unset.
            operationExtensionVars  = new OperationExtensionVars(operation, sourceConnectionContext, targetConnectionContext);
            // The password is stored as given, including null or empty.
            values.SetValue(this.sourcePassword, sourcePassword);
        }

        /// <summary>
        /// Gets the source object.
        /// </summary>
        /// <value>
        /// The source object.
        /// </value>
        public SystemEntry SourceObject
        {
            get { return operationExtensionVars.SourceObject; }
        }

        /// <summary>
        /// Gets the target object.
        /// </summary>
        /// <value>
        /// The target object.
        /// </value>
        public SystemEntry TargetObject
        {
            get { return operationExtensionVars.TargetObject; }
        }

        /// <summary>
        /// Gets the source connection cache.
        /// </summary>
        /// <value>
        /// The source connection cache.
        /// </value>
        public QcConnection SourceConnectionCache
        {
            get { return operationExtensionVars.SourceConnectionCache; }
        }

        /// <summary>
        /// Gets the target connection cache.
        /// </summary>
        /// <value>
        /// The target connection cache.
        /// </value>
        public QcConnection TargetConnectionCache
        {
            get { return operationExtensionVars.TargetConnectionCache; }
        }


        /// <summary>
        /// Gets the modify attributes request.
        /// </summary>
        /// <value>
        /// The modify attributes request.
        /// </value>
        public IModifyAttributesRequest ModifyAttributesRequest
        {
            // Only the modify attributes request is passed through; create, move, rename and
            // deprovision are not exposed to password service extensions.
            get { return operationExtensionVars.ModifyAttributesRequest; }
        }

        /// <summary>
        /// Gets the source password.
        /// </summary>
        /// <value>
        /// The source password.
        /// </value>
        public String SourcePassword
        {
            get { return values.GetValue(sourcePassword); }
        }
    }
}
