namespace Torritix.QuickConnect.UI.UICommon.Converters
{
    using System;
    using Torritix.QuickConnect.UnifiedConnectorModel.UI;
    using System.Collections;
    using System.Windows.Data;
    using System.Globalization;
    using System.Windows;

    /// <summary>
    /// Convert converter to determine whether the value is Null/Empty or not as input value.
    /// </summary>
    public class NullOrEmptyToBoolConverter : IValueConverter
    {
        /// <summary>
        /// Convert converter to determine whether the value is Null/Empty or not as input value.
        /// </summary>
        /// <param name="value">value to determine</param>
        /// <param name="targetType">The type of the target property, as a System.Type.</param>
        /// <param name="parameter">An optional parameter to be used in the converter logic.</param>
        /// <param name="culture">The culture of the conversion.</param>
        /// <returns>Input value</returns>
        public virtual object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            string para = parameter as string;
            // A "not" parameter, in any letter case, inverts the result.
            bool isNeg = !string.IsNullOrEmpty(para) && para.ToLower().Equals("not");

            // True here means the value has content; false means null or empty.
            bool isNullOrEmpty = false;
            if (value is ICollection)
            {
                isNullOrEmpty = (value as ICollection).Count > 0;
            }
            else if (value is int) //nothing is 0
            {
                // Only positive numbers count as content, so 0 and negatives give false.
                isNullOrEmpty = ((int)value > 0); 
            }
            else if (value is Thickness) //check value is valid margin
            {
                Thickness m = (Thickness)value;
                // True when any side is non-zero. A zero Thickness counts as empty.
                isNullOrEmpty = (m.Left != 0 || m.Right != 0 || m.Bottom != 0 || m.Top != 0);
            }
            else
            {
                string s = value as string;
                // Null and "" give false, while a non-empty string or any other non-null object
                // gives true. With "not", "" gives true.
                isNullOrEmpty = (s == null && value != null) || !string.IsNullOrEmpty(s);
            }

            return isNeg ? !isNullOrEmpty : isNullOrEmpty;
        }

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// A converted value. If the method returns null, the valid null value is used.
        public object ConvertBack(object value, Type targetType, 
            object parameter, CultureInfo culture)
        {
            return new Exception("This couldn't be visible to user.");
        }
    }
}
