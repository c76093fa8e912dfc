/*
 * Enumerates the interval choices: a day, twenty-four hours, last week, last month, or a specific
 * period.
 */
namespace Torritix.QuickConnect.UI.UICommon.CommonControls.ViewModels
{
    /// <summary>
    /// Time interval enumeration
    /// </summary>
    public enum DateTimeIntervalType
    {
        Day,
        TwentyFourHours,
        LastWeek,
        LastMonth,
        SpecificPeriod
    }
}
