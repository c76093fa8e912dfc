/*
 * Converts a migration run status to a boolean for binding: true for any status other than
 * Running, false for Running or null. Converting back is not supported and throws.
 */
using System;
using System.Windows.Data;
using Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.MiscClasses;

namespace Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.ViewModels
{
    public class StatusIsDoneConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value != null && ((MigrationRunStatuses)value != MigrationRunStatuses.Running);
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
