/*
 * Converts a ThresholdType into the unit label shown after a threshold value, for example
 * NumberOfOperations becomes "objects". The conversion is one-way: ConvertBack and any unlisted
 * enum value throw NotSupportedException.
 */
using Torritix.QuickConnect.ServiceModel.Internal;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Torritix.QuickConnect.UI.Converters
{
    public class ThresholdTypeConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast requires the bound value to be a boxed ThresholdType; null or another type
            // throws here.
            ThresholdType type = (ThresholdType)value;
            switch (type)
            {
                case ThresholdType.NumberOfOperations:
                    return "objects";
                case ThresholdType.PercentOfScope:
                    return "percent (%)";
                default:
                    throw new NotSupportedException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
