using System;
using System.Linq;
using System.Text;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Represents a property view that supports property value added via operations list.
    /// </summary>
    public class QcPropertyView
    {
        private readonly QcPropertyDescriptor propertyDescriptor;
        private readonly QcPropertyValue oldValue;
        private readonly QcPropertyValue newValue;
        private string stringView;

        /// <summary>
        /// Initializes QcPropertyView instance.
        /// </summary>
        /// <param name="propertyDescriptor">Current property descriptor.</param>
        /// <param name="value">Current property value.</param>
        public QcPropertyView(QcPropertyDescriptor propertyDescriptor, QcPropertyValue value)
            : this(propertyDescriptor, value, null)
        {
        }

        /// <summary>
        /// Initializes QcPropertyView instance.
        /// </summary>
        /// <param name="propertyDescriptor">Current property descriptor.</param>
        /// <param name="oldValue">Old property value. </param>
        /// <param name="newValue">New property value</param>
        public QcPropertyView(QcPropertyDescriptor propertyDescriptor, QcPropertyValue oldValue, QcPropertyValue newValue)
        {
            // The one-argument constructor puts the current value in oldValue and leaves newValue
            // null. IsChanged is then false, and ResultValue returns the current value.
            this.propertyDescriptor = propertyDescriptor;
            this.oldValue = oldValue;
            this.newValue = newValue;
        }

        /// <summary>
        /// Gets current property descriptor.
        /// </summary>
        /// <value>
        /// The property descriptor.
        /// </value>
        public QcPropertyDescriptor PropertyDescriptor
        {
            get { return propertyDescriptor; }
        }

        /// <summary>
        /// Gets string representation of the property view.
        /// </summary>
        /// <value>
        /// String representation of the property view.
        /// </value>
        public string StringView
        {
            get
            {
                // Built on first read and then cached. GetStringRepresentation never returns null,
                // since StringBuilder.ToString returns a string, so later reads reuse the cached
                // text, including an empty string.
                if (stringView == null)
                    stringView = GetStringRepresentation(this);
                return stringView;
            }
        }

        /// <summary>
        /// Gets a value indicating whether property was updated via operations list.
        /// </summary>
        /// <value>
        /// <c>true</c> if property value was changed by operations list; otherwise, <c>false</c>.
        /// </value>
        public bool IsChanged
        {
            // A non-null newValue is the only sign of a change, so a view built with a null new
            // value always reads as unchanged.
            get { return newValue != null; }
        }

        /// <summary>
        /// Gets result property value.
        /// </summary>
        /// <value>
        /// Property value modified by operations list.
        /// </value>
        public QcPropertyValue ResultValue
        {
            get
            {
                // For an unchanged property, oldValue holds the current value, so it is also the
                // result.
                if (!IsChanged)
                    return oldValue;
                return newValue;
            }
        }

        /// <summary>
        /// Gets result string value.
        /// </summary>
        /// <value>
        /// Result string value.
        /// </value>
        public string ResultStringValue
        {
            get
            {
                if (ResultValue == null)
                    return null;
                // Only the first value of a multivalued result; ResultValuesCount gives the total.
                return ResultValue.FirstValue;
            }
        }

        /// <summary>
        /// Gets a value indicating whether result property value represents object reference.
        /// </summary>
        /// <value>
        /// <c>true</c> if result property value is object reference; otherwise, <c>false</c>.
        /// </value>
        public bool IsResultValueObjectReference
        {
            get
            {
                if (ResultValue == null)
                    return false;
                return ResultValue.IsReferenceAttributeValue;
            }
        }

        /// <summary>
        /// Gets a value indicating whether result property value is multivalued.
        /// </summary>
        /// <value>
        /// <c>true</c> if result property value is multivalued; otherwise, <c>false</c>.
        /// </value>
        public bool IsResultValueMultivalued
        {
            get
            {
                if (ResultValue == null)
                    return false;
                return ResultValue.IsMultivalued;
            }
        }

        /// <summary>
        /// Gets a value indicating whether result property value represents set of nested operations list.
        /// </summary>
        /// <value>
        /// <c>true</c> if result property value is nested operations list; otherwise, <c>false</c>.
        /// </value>
        public bool IsResultValueNestedOperations
        {
            get
            {
                if (ResultValue == null)
                    return false;
                return ResultValue.IsNestedOperations;
            }
        }

        /// <summary>
        /// Gets result property values count.
        /// </summary>
        /// <value>
        /// Result property values count.
        /// </value>
        public int ResultValuesCount
        {
            get
            {
                if (ResultValue == null)
                    return 0;
                return ResultValue.ValuesCount;
            }
        }

        /// <summary>
        /// Gets old property value.
        /// </summary>
        /// <value>
        /// Old property value.
        /// </value>
        public QcPropertyValue OldValue
        {
            get
            {
                // Null when unchanged, because oldValue then holds the current value rather than a
                // previous one and must not be shown as an old value.
                if (!IsChanged)
                    return null;
                return oldValue;
            }
        }

        /// <summary>
        /// Gets string presentation of the old property value.
        /// </summary>
        /// <value>
        /// String presentation of the old property value.
        /// </value>
        public string OldStringValue
        {
            get
            {
                if (OldValue == null)
                    return null;
                // As with the result, only the first of several old values.
                return OldValue.FirstValue;
            }
        }

        /// <summary>
        /// Gets a value indicating whether old property value represents object reference.
        /// </summary>
        /// <value>
        /// <c>true</c> if old property value is object reference; otherwise, <c>false</c>.
        /// </value>
        public bool IsOldValueObjectReference
        {
            get
            {
                if (OldValue == null)
                    return false;
                return OldValue.IsReferenceAttributeValue;
            }
        }

        /// <summary>
        /// Gets a value indicating whether old property value is multivalued.
        /// </summary>
        /// <value>
        /// <c>true</c> if old property value is multivalued; otherwise, <c>false</c>.
        /// </value>
        public bool IsOldValueMultivalued
        {
            get
            {
                if (OldValue == null)
                    return false;
                return OldValue.IsMultivalued;
            }
        }

        /// <summary>
        /// Gets old property values count.
        /// </summary>
        /// <value>
        /// Old property values count.
        /// </value>
        public int OldValuesCount
        {
            get
            {
                if (OldValue == null)
                    return 0;
                return OldValue.ValuesCount;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // A view with no descriptor has no name and returns null.
            if (propertyDescriptor == null)
                return null;
            return propertyDescriptor.PropertyName;
        }

        /// <summary>
        /// For example, a changed, non-reference, multivalued result with FirstValue "a" and a
        /// single old value "b" gives "a;... (Old value: b)". A reference result gives
        /// "(values...)". An unchanged property gives only its current first value, plus ";..." if
        /// it is multivalued. With no result value, the result part is empty.
        /// </summary>
        private static string GetStringRepresentation(QcPropertyView propertyView)
        {
            StringBuilder sb = new StringBuilder();
            QcPropertyValue value = propertyView.ResultValue;
            if (value != null)
            {
                if (value.IsReferenceAttributeValue)
                    sb.Append("(values...)");
                else
                {
                    sb.Append(value.FirstValue);
                    if (value.IsMultivalued)
                        sb.Append(";...");
                }
            }
            
            // OldValue is already null when unchanged; this also skips the suffix when a change
            // has no previous value. The old value is always printed by FirstValue, even when it
            // is a reference.
            if (propertyView.IsChanged && propertyView.OldValue != null)
            {
                sb.Append(" (Old value: ");
                sb.Append(propertyView.OldValue.FirstValue);
                if (propertyView.OldValue.IsMultivalued)
                    sb.Append(";...");
                sb.Append(")");
            }
            return sb.ToString();
        }
    }
}
