using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ExecutionStorage
{
    /// <summary>
    /// Defines object caclulate operation values for reference attributes
    /// </summary>
    public interface IReferenceOperationValuesCalculator
    {
        /// <summary>
        /// Calcs single valued ref attribute operation value
        /// </summary>
        /// <param name="dictionary">Mapping dictionary</param>
        /// <param name="sourceObject">Source object</param>
        /// <param name="sourceAttrName">Sourec object reference attribute name</param>
        /// <param name="targetObject">Target object</param>
        /// <param name="targetAttrName">Target object reference attribute name</param>
        /// <param name="opType">Operation type</param>
        /// <param name="options">Sync options in the rule</param>
        /// <param name="backSync">Is back sync calc</param>
        /// <returns></returns>
        IRefAttributeOperationValue GetSingleValuedRefAttrOperationValue(MappingDictionary dictionary,
            SystemEntry sourceObject, string sourceAttrName, SystemEntry targetObject, string targetAttrName,
            OperationType opType, ReferencesSyncOptions options, bool backSync);

        /// <summary>
        /// Calcs reference attribute operation values
        /// </summary>
        /// <param name="dictionary">Mapping dictionary</param>
        /// <param name="sourceObject">Source object</param>
        /// <param name="sourceAttrName">Source object reference attribute name</param>
        /// <param name="targetObject">Target object</param>
        /// <param name="targetAttrName">Target object reference attribute name</param>
        /// <param name="opType">Operation type</param>
        /// <param name="options">Sync options in the rule</param>
        /// <param name="backSync">Is back sync calc</param>
        /// <returns></returns>
        IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(MappingDictionary dictionary,
            SystemEntry sourceObject, string sourceAttrName, SystemEntry targetObject, string targetAttrName,
            OperationType opType, ReferencesSyncOptions options, bool backSync);
    }
}
