using System.Collections.Generic;
using JalneBex.Common.Configuration;
using JalneBex.Common.Operations;

namespace JalneBex.ExecutionStorage
{
    /// <summary>
    /// Calculates operation values for different types of references.
    /// </summary>
    public interface IReferenceOperationValuesCalculator
    {
        /// <summary>
        /// Single-valued reference attributes hold at most one reference, hence one value instead
        /// of a sequence.
        /// </summary>
        IRefAttributeOperationValue GetSingleValuedRefAttrOperationValue(
            ReferencesDictionary dictionary,
            ITestModeOperationBlank rootOperationBlank,
            string sourceAttrName,
            string targetAttrName,
            ReferencesSyncOptions options);

        /// <summary>
        /// Gets reference operation values. Decides which logic to use based on root operation type and options specified.
        /// </summary>
        IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(
            ReferencesDictionary dictionary,
            ITestModeOperationBlank rootOperationBlank,
            string sourceAttrName,
            string targetAttrName,
            ReferencesSyncOptions options);
    }
}
