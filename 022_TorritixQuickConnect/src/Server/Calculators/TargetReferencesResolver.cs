namespace Torritix.QuickConnect.Server.Calculators
{
    using System.Collections.Generic;

    using Torritix.QuickConnect.Common;
    using Torritix.QuickConnect.ServiceModel;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UnifiedConnectorModel;

    /// <summary>
    /// References resolver for target objects.
    /// </summary>
    internal class TargetReferencesResolver : IReferencesResolver
    {
        /// <summary>
        /// Calculator helper.
        /// </summary>
        private readonly IOperationCalculatorHelper calculatorHelper;

        /// <summary>
        /// Used attributes expancder.
        /// </summary>
        private readonly AttributesToLoadCalculator attrsToLoadCalculator;

        /// <summary>
        /// Initializes a new instance of the <see cref="TargetReferencesResolver"/> class.
        /// </summary>
        /// <param name="calculatorHelper">Calculator helper.</param>
        /// <param name="attrsToLoadCalculator">Used attributes expancder.</param>
        public TargetReferencesResolver(IOperationCalculatorHelper calculatorHelper, AttributesToLoadCalculator attrsToLoadCalculator)
        {
            this.calculatorHelper = calculatorHelper;
            this.attrsToLoadCalculator = attrsToLoadCalculator;
        }

        /// <summary>
        /// Gets value of reference attribute for specified object.
        /// </summary>
        /// <param name="rootObject">Object whose attribute should be resolved.</param>
        /// <param name="attributeName">Name of reference attribute.</param>
        /// <returns>Value of reference attribute.</returns>
        public IEnumerable<SystemEntry> GetReferenceAttributeValues(SystemEntry rootObject, string attributeName)
        {
            // The load set is computed for the root object's own attribute on the target side.
            QcAttributeNameCollection targetProvProfileMembersAttrs = this.attrsToLoadCalculator.GetTargetReferencesAttributesToLoad(rootObject, attributeName);

            return this.calculatorHelper.GetTargetReferenceAttributeValues(rootObject, attributeName, targetProvProfileMembersAttrs);
        }

        /// <summary>
        /// Gets value of parent property for specified object.
        /// </summary>
        /// <param name="rootObject">Object whose parent should be resolved.</param>
        /// <param name="preferredObjectType">Type of object that will be prefered for returning.</param>
        /// <returns>Parent object.</returns>
        public SystemEntry GetObjectParent(SystemEntry rootObject, string preferredObjectType)
        {
            // Only the attributes needed to find the parent on the target side are loaded.
            QcAttributeNameCollection targetAttributesToLoad =
                this.attrsToLoadCalculator.GetTargetParentAttributesToLoad(rootObject);

            // preferredObjectType is passed through to choose between possible parent objects.
            return this.calculatorHelper.GetTargetObjectParent(rootObject, targetAttributesToLoad, preferredObjectType);
        }

        /// <summary>
        /// Gets opeation value for reference attribute.
        /// </summary>
        /// <param name="sourceObject">Source object whose reference will be resolved.</param>
        /// <param name="sourceAttrName">Source object attribute name whoce references will be resolved.</param>
        /// <param name="targetObject">Target object that should be synchronized.</param>
        /// <param name="targetAttrName">Target object attribute name for which operation value should be calculated.</param>
        /// <param name="opType">Type of operation which is calculated.</param>
        /// <param name="options">Data synchronization options.</param>
        /// <returns>Collection of operation values.</returns>
        public IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(
            SystemEntry sourceObject,
            string sourceAttrName,
            SystemEntry targetObject,
            string targetAttrName,
            OperationType opType,
            ReferencesSyncOptions options)
        {
            // Unlike SourceReferencesResolver, each side's load set is computed from that side's
            // own object and attribute.
            var targetAttributesToLoad = this.attrsToLoadCalculator.GetTargetReferencesAttributesToLoad(targetObject, targetAttrName);
            var sourceAttributesToLoad = this.attrsToLoadCalculator.GetSourceReferencesAttributesToLoad(sourceObject, sourceAttrName);

            // Arguments are passed source first and target second, with isReferenceFromTarget
            // false, as in forward sync.
            return this.calculatorHelper.GetReferenceOperationValues(
                sourceObject, sourceAttrName, sourceAttributesToLoad,
                targetObject, targetAttrName, targetAttributesToLoad,
                opType, options, backSync: false);
        }

        /// <summary>
        /// Gets operation value for reference for singlevalued attribute.
        /// </summary>
        /// <param name="sourceObject">Source object whose reference will be resolved.</param>
        /// <param name="sourceAttrName">Source object attribute name whoce references will be resolved.</param>
        /// <param name="targetObject">Target object that should be synchronized.</param>
        /// <param name="targetAttrName">Target object attribute name for which operation value should be calculated.</param>
        /// <param name="opType">Type of operation which is calculated.</param>
        /// <param name="options">Data synchronization options.</param>
        /// <returns>Singlevalued operation value.</returns>
        public IRefAttributeOperationValue GetSingleValuedRefAttrOperationValue(
            SystemEntry sourceObject,
            string sourceAttrName,
            SystemEntry targetObject,
            string targetAttrName,
            OperationType opType,
            ReferencesSyncOptions options)
        {
            // The load sets mirror the multivalued overload; both overloads must change together.
            var targetAttributesToLoad = this.attrsToLoadCalculator.GetTargetReferencesAttributesToLoad(targetObject, targetAttrName);
            var sourceAttributesToLoad = this.attrsToLoadCalculator.GetSourceReferencesAttributesToLoad(sourceObject, sourceAttrName);

            // A null result means no change, and callers then record nothing for the attribute.
            return this.calculatorHelper.GetSingleValuedRefAttrOperationValue(
                sourceObject, sourceAttrName, sourceAttributesToLoad,
                targetObject, targetAttrName, targetAttributesToLoad,
                opType, options, backSync: false);
        }
    }
}
