namespace Torritix.QuickConnect.Server.Calculators
{
    using System.Collections.Generic;

    using Torritix.QuickConnect.Common;
    using Torritix.QuickConnect.ServiceModel;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UnifiedConnectorModel;

    /// <summary>
    /// References resolver for source objects.
    /// </summary>
    internal class SourceReferencesResolver : IReferencesResolver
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
        /// Initializes a new instance of the <see cref="SourceReferencesResolver"/> class.
        /// </summary>
        /// <param name="calculatorHelper">Calculator helper.</param>
        /// <param name="attrsToLoadCalculator">Used attributes expancder.</param>
        public SourceReferencesResolver(IOperationCalculatorHelper calculatorHelper, AttributesToLoadCalculator attrsToLoadCalculator)
        {
            // Neither dependency is null-checked; a null one fails on the first call.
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
            // Attributes to load are worked out from the object and attribute before the values
            // are read from the source side.
            QcAttributeNameCollection sourceAttributesToLoad = this.attrsToLoadCalculator.GetSourceReferencesAttributesToLoad(rootObject, attributeName);

            return this.calculatorHelper.GetSourceReferenceAttributeValues(rootObject, attributeName, sourceAttributesToLoad);
        }

        /// <summary>
        /// Gets value of parent property for specified object.
        /// </summary>
        /// <param name="rootObject">Object whose parent should be resolved.</param>
        /// <param name="preferredObjectType">Type of object that will be prefered for returning.</param>
        /// <returns>Parent object.</returns>
        public SystemEntry GetObjectParent(SystemEntry rootObject, string preferredObjectType)
        {
            // Only the attributes needed to find the parent are loaded.
            QcAttributeNameCollection sourceAttributesToLoad =
                this.attrsToLoadCalculator.GetSourceParentAttributesToLoad(rootObject);

            // preferredObjectType only sets which object type is preferred when the parent is
            // resolved.
            return this.calculatorHelper.GetSourceObjectParent(rootObject, sourceAttributesToLoad, preferredObjectType);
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
            // These names look crossed: the attributes on the sourceObject side are computed as
            // target attributes, and those on the targetObject side as source attributes. In this
            // resolver the roles are swapped, and the arguments are passed to the helper swapped
            // to match.
            var targetAttributesToLoad = this.attrsToLoadCalculator.GetTargetReferencesAttributesToLoad(sourceObject, sourceAttrName);
            var sourceAttributesToLoad = this.attrsToLoadCalculator.GetSourceReferencesAttributesToLoad(targetObject, targetAttrName);

            // Arguments are passed target first and source second, with isReferenceFromTarget
            // true, because the source resolver serves reverse sync, where the referenced objects
            // come from the target.
            return this.calculatorHelper.GetReferenceOperationValues(
                targetObject, targetAttrName, sourceAttributesToLoad,
                sourceObject, sourceAttrName, targetAttributesToLoad,
                opType, options, backSync: true);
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
            // The same crossed load-set calculation as in GetReferenceOperationValues, for the
            // single-valued case.
            var targetAttributesToLoad = this.attrsToLoadCalculator.GetTargetReferencesAttributesToLoad(sourceObject, sourceAttrName);
            var sourceAttributesToLoad = this.attrsToLoadCalculator.GetSourceReferencesAttributesToLoad(targetObject, targetAttrName);

            // The same swapped argument order and isReferenceFromTarget true as the multivalued
            // overload; keep both overloads consistent.
            return this.calculatorHelper.GetSingleValuedRefAttrOperationValue(
                targetObject, targetAttrName, sourceAttributesToLoad,
                sourceObject, sourceAttrName, targetAttributesToLoad,
                opType, options, backSync: true);
        }
    }
}
