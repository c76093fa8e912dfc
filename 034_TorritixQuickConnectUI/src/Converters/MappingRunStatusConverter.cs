/*
 * Turns a MappingRunStatus into the short status text shown through a binding, grouping several
 * states under Idle or Running.
 */
using System;
using System.Windows.Data;
using Torritix.QuickConnect.UI.Enums;

namespace Torritix.QuickConnect.UI.Converters
{
    public class MappingRunStatusConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            MappingRunStatus mappingRunStatus = ((MappingRunStatus)value);
            switch (mappingRunStatus)
            {
                // Completed apply runs, stopped runs and failed runs all show as Idle, so the text
                // alone does not tell an error apart from a normal finish.
                case MappingRunStatus.NotRunning:
                case MappingRunStatus.ApplyModeCompleted:
                case MappingRunStatus.Stopped:
                case MappingRunStatus.Error:
                    return "Idle";

                case MappingRunStatus.TestMode:
                case MappingRunStatus.ApplyMode:
                    return "Running";

                case MappingRunStatus.TestModeCompleted:
                    return "Ready to commit";

                case MappingRunStatus.Unknown:
                    return "Unknown";

                // Any status without a case here throws, so each new enum member needs its own
                // case.
                default:
                    throw new Exception("The method or operation is not implemented.");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion works one way only: binding from the text back to a status throws.
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
