namespace Torritix.QuickConnect.Server.Calculators
{
    using System.Collections.Generic;
    using System.Linq;

    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UnifiedConnectorModel;

    /// <summary>
    /// Provides list of used attributes.
    /// </summary>
    public class DictionaryBasedUsedSchemaProvider : IUsedAttributesProvider, ISchemaProvider
    {
        /// <summary>
        /// Scheme used while calculating data changes.
        /// </summary>
        private readonly IDictionary<string, AttributeSchemaCollection> usedAttributes;

        /// <summary>
        /// Attributes needed for data change calculatio.
        /// </summary>
        private readonly IDictionary<string, QcAttributeNameCollection> attributesForImport;

        /// <summary>
        /// Fallback set returned by GetAttributesToLoad when no import attributes are registered
        /// for an object type.
        /// </summary>
        private readonly QcAttributeNameCollection uniqueIdAttributes;

        // ReSharper disable InconsistentNaming

        /// <summary>
        /// Empty AttributeSchemaCollection.
        /// </summary>
        private static readonly AttributeSchemaCollection emtyAttributeSchemaCollection =
            new AttributeSchemaCollection();

        /// <summary>
        /// Initializes a new instance of the <see cref="DictionaryBasedUsedSchemaProvider"/> class.
        /// </summary>
        /// <param name="usedAttributes">Scheme used while calculating data changes.</param>
        /// <param name="attributesForImport">Attributes needed for data change calculatio.</param>
        public DictionaryBasedUsedSchemaProvider(
            IDictionary<string, AttributeSchemaCollection> usedAttributes,
            IDictionary<string, QcAttributeNameCollection> attributesForImport,
            QcAttributeNameCollection uniqueIdAttributes)
        {
            // The dictionaries are held as passed, not copied, so later changes by the caller show
            // through this provider.
            this.usedAttributes = usedAttributes;
            this.attributesForImport = attributesForImport;
            this.uniqueIdAttributes = uniqueIdAttributes;
        }

        /// <summary>
        /// Tryies to get details about attributes used while calculation.
        /// </summary>
        /// <param name="objectType">Type of object for which data changes are calculated.</param>
        /// <returns>Details about attributes.</returns>
        public AttributeSchemaCollection GetAttributes(string objectType)
        {
            AttributeSchemaCollection result;

            // An unknown object type yields the shared empty collection rather than an exception
            // or null.
            if (!this.usedAttributes.TryGetValue(objectType, out result))
            {
                // This static instance is shared by every provider and caller, so callers must not
                // add to the returned collection.
                result = emtyAttributeSchemaCollection;
            }

            return result;
        }

        /// <summary>
        /// Tries to get collection of attributes that should be loaded from environment for data change calculation.
        /// </summary>
        /// <param name="objectType">Type of object for which data changes are calculated.</param>
        /// <returns>Collection of attributes.</returns>
        public QcAttributeNameCollection GetAttributesToLoad(string objectType)
        {
            QcAttributeNameCollection result;
            // Types missing from the import map still load the unique id attributes, so objects of
            // any type can at least be identified.
            if (!this.attributesForImport.TryGetValue(objectType, out result))
            {
                // The same uniqueIdAttributes instance is returned to every caller that misses, so
                // changes to it are seen by all.
                result = this.uniqueIdAttributes;
            }

            return result;
        }
    }
}
