/*
 * Extends the base OperationApplier for provisioning by recording what a successful apply
 * produced. The base call does the work, and its SystemEntry ResultObject is kept. In a finally
 * block, a non-null result is written back to the request, added to the target connector space
 * under its anchor, and linked to the source object by a provisioning mapping. Each side's anchor
 * is built by AnchorBuilder from that side's connection UniqueIdAttributes.
 */
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.Server.Calculators;
using Torritix.QuickConnect.Server.Extensions;

namespace Torritix.QuickConnect.Server.OperationAppliers{
    public class ProvisionOperationApplier : OperationApplier{
        #region Class members

        readonly IMappingSubStorage mappingSubStorage;
        readonly IConnectorSubSpace targetConnectorSubSpace;
        /// <summary>
        /// Kept alongside the base class copies because the bookkeeping below needs each
        /// connection's UniqueIdAttributes.
        /// </summary>
        readonly ConnectionContext sourceConnectionContext;
        readonly ConnectionContext targetConnectionContext;
        #endregion

        #region Constructor

        public ProvisionOperationApplier(System.Guid serviceId
            , string serviceName
            , ConnectionContext sourceConnectionContext
            , ConnectionContext targetConnectionContext
            , IMappingSubStorage mappingSubStorage
            , IConnectorSubSpace targetConnectorSubSpace
            , IOperationDetailsProvider operationDetailsProvider) :
            base(serviceId
                , serviceName
                , operationDetailsProvider
                , sourceConnectionContext
                , targetConnectionContext){

            this.sourceConnectionContext = sourceConnectionContext;
            this.targetConnectionContext = targetConnectionContext;
            this.mappingSubStorage = mappingSubStorage;
            this.targetConnectorSubSpace = targetConnectorSubSpace;
        }

        #endregion

        /// <summary>
        /// Applies operation
        /// </summary>
        /// <param name="operation">Operation</param>
        /// <param name="extensionCommandProcessor">Extension command processor</param>
        public override IOperationResult ApplyOperation(IOperation operation, QcExtensionCommandProcessor extensionCommandProcessor){
            // Stays null unless the base call returns a result object, which is how the finally
            // block tells whether there is anything to record.
            SystemEntry provisionResult = null;

            try{
                IOperationResult applyOperationResult = base.ApplyOperation(operation, extensionCommandProcessor);
                provisionResult = applyOperationResult.ResultObject;

                return applyOperationResult;
            }
            finally{
                // If base.ApplyOperation throws, or returns a null ResultObject, nothing is
                // recorded. An exception thrown inside this block propagates even though the base
                // apply itself succeeded.
                if (provisionResult != null){
                    // Copies the resulting entry's Name and ParentPath back onto the operation's
                    // provision request.
                    ProvisionRequest provisionRequest = operation.OperationRequest.AsProvisionRequest();
                    provisionRequest.Name = provisionResult.Name;
                    provisionRequest.ParentPath = provisionResult.ParentPath;

                    System.Guid targetAnchor = AnchorBuilder.CreateAnchor(provisionResult
                        , targetConnectionContext.Connection.UniqueIdAttributes);

                    // save adding object into the target connector space
                    targetConnectorSubSpace.AddObject(targetAnchor, provisionResult);

                    // generate mappings for the new object and save result(mapping) into MappingStorage
                    System.Guid sourceAnchor = AnchorBuilder.CreateAnchor(operation.SourceObject
                        , sourceConnectionContext.Connection.UniqueIdAttributes);

                    // Anchor is keyed by connection id, so a single mapping ties the source
                    // object's anchor to the new target object's anchor.
                    MappingData mapping = new MappingData();
                    mapping.MappingType = QcMappingType.Provisioning;
                    mapping.Anchor[operation.SourceConnectionId] = sourceAnchor;
                    mapping.Anchor[operation.TargetConnectionId] = targetAnchor;

                    mappingSubStorage.SaveMappingData(mapping);
                }

            }
        }
    }
}
