namespace Torritix.QuickConnect.UnifiedConnectorModel.Internal
{
    using global::System.Collections;

    /// <summary>
    /// This class rebresents an attribute modification which merges attribute values with value of another attribute. 
    /// </summary>
    public class QcMergeAttributeModification : QcAttributeModification
    {
        readonly string sourceAttributeName;

        /// <summary>
        /// Initializes a new instance of the <see cref="QcMergeAttributeModification"/> class.
        /// </summary>
        /// <param name="name"> The name of the attribute.</param>
        /// <param name="type"> The type of the attribute that defines interpretation of the values.</param>
        /// <param name="values"> The collection of values. Null value clears all values.</param>
        /// <param name="operation"> The modification type that defines way of merging of the <paramref name="values"/>
        /// with existing ones.</param>
        /// <param name="sourceAttributeName">The name of the source attribute.</param>
        public QcMergeAttributeModification(
            string name,
            QcAttributeType type,
            ICollection values,
            QcAttributeOperation operation,
            string sourceAttributeName)
            : base(name, type, values, operation)
        {
            // The name is stored as given. On write, its presence as an attribute alone is what
            // marks the modification as a merge on read.
            this.sourceAttributeName = sourceAttributeName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QcMergeAttributeModification"/> class.
        /// </summary>
        /// <param name="name">The name of the attribute.</param>
        /// <param name="type">The type of the attribute that defines interpretation of the values.</param>
        /// <param name="values">The collection of values. Null value clears all values.</param>
        /// <param name="operation">The modification type that defines way of merging of the <paramref name="values"/>
        /// with existing ones.</param>
        /// <param name="secure">When set to <c>true</c> the attribute value is considered as secure and shold be  
        /// handled as sensitive data.</param>
        /// <param name="encrypted">When set to <c>true</c> the attribute values is encrypted.</param>
        /// <param name="sourceAttributeName">The name of the source attribute.</param>
        public QcMergeAttributeModification(
            string name,
            QcAttributeType type,
            ICollection values,
            QcAttributeOperation operation,
            string sourceAttributeName,
            bool secure,
            bool encrypted) 
            : base(name, type, values, operation, secure, encrypted)
        {
            this.sourceAttributeName = sourceAttributeName;
        }

        /// <summary>
        /// Gets the name of the source attribute.
        /// </summary>
        /// <value>The name of the source attribute.</value>
        public string SourceAttributeName
        {
            get { return sourceAttributeName; }
        }
    }
}
