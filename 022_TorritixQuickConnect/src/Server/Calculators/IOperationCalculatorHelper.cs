/*
 * Declares what an operation calculator draws on from its surroundings. It computes
 * reference-attribute operation values between a source and a target entry, finds reference values
 * and parents on either side, derives a target parent path from mappings, builds an operation from
 * requests, and exposes the merge storage. Each lookup takes the attribute names to load, so the
 * caller decides how much of each related entry is fetched.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.MappingStorage;

namespace Torritix.QuickConnect.Server.Calculators
{
    public interface IOperationCalculatorHelper
    {
        /// <summary>
        /// Returns one value rather than a sequence, for a reference attribute on a single-valued
        /// basis, with the same inputs as the sequence form below.
        /// </summary>
        IRefAttributeOperationValue GetSingleValuedRefAttrOperationValue(SystemEntry sourceObject,
            string sourceAttrName,
            QcAttributeNameCollection sourceAttrsToLoad, 
            SystemEntry targetObject, 
            string targetAttrName,
            QcAttributeNameCollection targetAttrsToLoad, 
            OperationType opType,
            ReferencesSyncOptions options,
            bool backSync);

        IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(SystemEntry sourceObject,
            string sourceAttrName, 
            QcAttributeNameCollection sourceAttrsToLoad, 
            SystemEntry targetObject,
            string targetAttrName, 
            QcAttributeNameCollection targetAttrsToLoad,
            OperationType opType, 
            ReferencesSyncOptions options,
            bool backSync);

        string GetMappingBasedTargetParentPath(SystemEntry sourceObject);

        /// <summary>
        /// Source and target variants share one shape, so the caller picks the side by method
        /// rather than by flag.
        /// </summary>
        IEnumerable<SystemEntry> GetSourceReferenceAttributeValues(SystemEntry rootObject,
            string attributeName,
            QcAttributeNameCollection attributesToLoad);

        IEnumerable<SystemEntry> GetTargetReferenceAttributeValues(SystemEntry rootObject,
            string attributeName,
            QcAttributeNameCollection attributesToLoad);

        SystemEntry GetSourceObjectParent(SystemEntry rootObject, 
            QcAttributeNameCollection attributesToLoad, 
            string preferredObjectType);

        SystemEntry GetTargetObjectParent(SystemEntry rootObject, 
            QcAttributeNameCollection attributesToLoad,
            string preferredObjectType);

        /// <summary>
        /// Takes a forward request and a separate back-sync request for the one operation being
        /// built.
        /// </summary>
        IOperation CreateOperation(SystemEntry sourceObject, 
            SystemEntry targetObject, 
            Request request, 
            Request backSyncRequest, 
            OperationType opType);

        IMergeStorage MergeStorage { get; }
    }
}
