/*
 * Wraps one attribute for display, together with the operation the factory supplies. A
 * modification is passed in as its base attribute type. Each stored value is turned into text
 * through PropertyValueConverter.
 */
namespace Torritix.QuickConnect.UI
{
    #region Using directives.

    using System.Collections.ObjectModel;

    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UnifiedConnectorModel;

    #endregion

    public class QcAttributePropertyValue : QcPropertyValue
    {
        private readonly QcAttribute attribute;
        private readonly QcAttributeOperation operation;

        public QcAttributePropertyValue(QcAttribute attribute, QcAttributeOperation operation)
        {
            this.attribute = attribute;
            this.operation = operation;
        }

        public override bool IsMultivalued
        {
            // True when more than one value is stored, or when the operation is anything other
            // than Replace, even if there is only one value.
            get { return attribute.Values.Count > 1 || AttributeOperation != QcAttributeOperation.Replace; }
        }

        public override string FirstValue
        {
            get
            {
                // An attribute with no values gives null rather than an index error.
                if (attribute.Values.Count > 0)
                {
                    return PropertyValueConverter.ConverToString(attribute.Values[0]);
                }

                return null;
            }
        }

        public override int ValuesCount
        {
            get { return attribute.Values.Count; }
        }

        public QcAttributeOperation AttributeOperation
        {
            get { return operation; }
        }

        public ObservableCollection<string> AllValues
        {
            get
            {
                // A new collection is built on every read, in the attribute's value order. Editing
                // it does not change the attribute.
                ObservableCollection<string> values = new ObservableCollection<string>();
                foreach (object value in attribute.Values)
                {
                    values.Add(PropertyValueConverter.ConverToString(value));
                }

                return values;
            }
        }
    }
}
