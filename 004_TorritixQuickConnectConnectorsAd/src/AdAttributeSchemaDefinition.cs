using System;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.AdConnector
{
    using Torritix.QuickConnect.AdsiHelpers;

    /// <summary>
    /// AD specific attribute definition
    /// </summary>
    internal class AdAttributeSchemaDefinition
    {
        #region Props ...
        /// <summary>
        /// Gets definition used for connection to other systems
        /// </summary>
        public AttributeSchemaDefinition GenericDefinition { get; private set; }

        /// <summary>
        /// Gets LinkID used for identifying linked attribute
        /// </summary>
        public int? LinkId { get; private set; }

        #endregion

        #region Constructors ...
        /// <summary>
        /// Creates instance of the object
        /// </summary>
        /// <param name="genericDefinition">
        /// general part of definition
        /// </param>
        /// <param name="linkId">LinkID</param>
        public AdAttributeSchemaDefinition(AttributeSchemaDefinition genericDefinition, int? linkId)
        {
            // A null generic definition is rejected here, so GenericDefinition is never null once
            // constructed; LinkId may be null and is stored as given.
            if (genericDefinition == null)
            {
                throw new System.ArgumentNullException("AttributeSchemaDefinition genericDefinition");
            }
            this.GenericDefinition = genericDefinition;
            this.LinkId = linkId;
        }
        #endregion
    }
}
