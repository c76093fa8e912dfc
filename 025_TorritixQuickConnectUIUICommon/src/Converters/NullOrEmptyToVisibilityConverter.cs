namespace Torritix.QuickConnect.UI.UICommon.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;

    /// <summary>
    /// To check if data is null or empty and return visibility as accordingly.
    /// </summary>
    public class NullOrEmptyToVisibilityConverter : NullOrEmptyToBoolConverter
    {
        /// <summary>
        /// To check if data is null or empty and return visibility as accordingly.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// A converted value. If the method returns null, the valid null value is used.
        public override object Convert(object value, Type targetType, 
            object parameter, CultureInfo culture)
        {
            // The base result already includes the "not" inversion. False maps to Collapsed rather
            // than Hidden, so the element takes no layout space.
            bool b = (bool)base.Convert(value, targetType, parameter, culture);
            return b ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
