using System;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.AdConnector
{
    /// <summary>
    /// AD specific class definition
    /// </summary>
    internal class AdClassSchemaDefinition
    {
        #region Props ...

        /// <summary>
        /// Gets definition used for connection to other systems
        /// </summary>
        public ClassSchemaDefinition GenericDefinition { get; private set; }

        /// <summary>
        /// Gets possible attribute names of the class
        /// </summary>
        public string[] Attributes { get; private set; }

        #endregion

        #region Constructors ...
        /// <summary>
        /// Creates instance of AdClassSchemaDefinition
        /// </summary>
        /// <param name="genericDefinition">
        /// Generic ClassSchemaDefintion
        /// </param>
        /// <param name="attributes">
        /// List of possible attributes
        /// </param>
        public AdClassSchemaDefinition(ClassSchemaDefinition genericDefinition, string[] attributes)
        {
            if (genericDefinition == null)
            {
                throw new System.ArgumentNullException("ClassSchemaDefinition genericDefinition");
            }
            if (attributes == null)
            {
                throw new System.ArgumentNullException("string[] attributes");
            }
            this.GenericDefinition = genericDefinition;
            this.Attributes = attributes;
        }
        #endregion
    }
}
