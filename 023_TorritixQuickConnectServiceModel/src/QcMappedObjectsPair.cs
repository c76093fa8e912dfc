/*
 * Public wrapper around an internal mapping operation. It exposes the two connection ids and the
 * object mapped on each side.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using IMappingOperation = Torritix.QuickConnect.ServiceModel.Internal.IMappingOperation;
using IMappingOperationResult = Torritix.QuickConnect.ServiceModel.Internal.IMappingOperationResult;

namespace Torritix.QuickConnect.ServiceModel
{
    public class QcMappedObjectsPair
    {
        private readonly IMappingOperation internalMappingOperation;

        internal QcMappedObjectsPair(IMappingOperation mappingOperation)
        {
            internalMappingOperation = mappingOperation;
        }
        

        public Guid Connection1Id
        {
            get { return internalMappingOperation.Connection1Id; }
        }

        public Guid Connection2Id
        {
            get { return internalMappingOperation.Connection2Id; }
        }

        /// <summary>
        /// The lookup is keyed by connection id; passing Connection1Id or Connection2Id selects the
        /// side.
        /// </summary>
        public SystemEntry GetObject(Guid connectionId)
        {
            return internalMappingOperation.Object[connectionId];
        }

        internal IMappingOperation InternalMappingOperation
        {
            get { return internalMappingOperation; }
        }
    }
}
