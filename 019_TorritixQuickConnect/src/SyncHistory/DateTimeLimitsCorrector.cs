namespace Torritix.QuickConnect.SyncHistory
{
    using Torritix.QuickConnect.QcProjects.Tables;
    using System.Data.SqlTypes;
    using System;
    using System.Data.SqlClient;

    /// <summary> Helper class to correct values outside allowed SqlDataTime limits </summary>
    internal static class DateTimeLimitsCorrector
    {
        /// <summary>Get DateTime.MinValue or DateTime.MaxValue in case of value is out of SqlDateTime limits </summary>
        public static DateTime GetCorrectedValue(this DateTime dateTime)
        {
            // SqlDateTime covers 1753-01-01 to 9999-12-31 23:59:59.997, while DateTime reaches
            // back to year 1, so DateTime.MinValue would be rejected by a datetime column without
            // this clamp.
            if (dateTime > SqlDateTime.MaxValue.Value)
            {
                return SqlDateTime.MaxValue.Value;
            }
            // Example: DateTime.MinValue (0001-01-01) comes back as 1753-01-01.
            if (dateTime < SqlDateTime.MinValue.Value)
            {
                return SqlDateTime.MinValue.Value;
            }
            return dateTime; // Value is valid, do nothing
        }
    }
}
