/*
 * Resolves references for one entry: the entries a reference attribute points to, a parent entry
 * of a preferred type, and the operation values that relate a target's reference attribute to a
 * source's. Unlike IOperationCalculatorHelper, none of these take attribute names to load or a
 * back-sync flag.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.Calculators
{
    public interface IReferencesResolver
    {
        IEnumerable<SystemEntry> GetReferenceAttributeValues(SystemEntry rootObject, string attributeName);

        SystemEntry GetObjectParent(SystemEntry rootObject, string preferredObjectType);

        IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(
            SystemEntry sourceObject, 
            string sourceAttrName, 
            SystemEntry targetObject, 
            string targetAttrName,
            OperationType opType,
            ReferencesSyncOptions options);

        IRefAttributeOperationValue GetSingleValuedRefAttrOperationValue(
            SystemEntry sourceObject, 
            string sourceAttrName,
            SystemEntry targetObject, 
            string targetAttrName,
            OperationType opType,
            ReferencesSyncOptions options);
    }
}
