/*
 * Holds the selected time range for a date-interval picker, either a preset relative to now or a
 * user-chosen pair of dates. DateFrom and DateTo compute their values on each read from the
 * current period type, so presets move with the clock. The stored dates are returned only for
 * SpecificPeriod. Changing the period type always raises DateTimeChanged, while editing the dates
 * raises it only when the constructor asked for that.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;

namespace Torritix.QuickConnect.UI.UICommon.CommonControls.ViewModels
{
    public class DateTimeIntervalControlViewModel : ViewModelBase
    {
        #region Settings

        bool _toRaiseSpecificDateChange; // Specifies whether to raise DateTimeChanged event if a specific date is changed.

        /// <summary>
        /// Display labels for each period type, keyed by enum value.
        /// </summary>
        public static Dictionary<DateTimeIntervalType, string> DateTimeIntervals = new Dictionary<DateTimeIntervalType, string>
        {
            { DateTimeIntervalType.Day, "Today" },
            { DateTimeIntervalType.TwentyFourHours, "Last 24 hours" },
            { DateTimeIntervalType.LastWeek, "Last week" },
            { DateTimeIntervalType.LastMonth, "Last month"},
            { DateTimeIntervalType.SpecificPeriod, "Between " }
        };

        #endregion Settings

        #region Events

        public event Action<DateTimeIntervalControlViewModel> DateTimeChanged;

        #endregion Events

        #region Fields

        DateTime? _dateFrom;

        DateTime? _dateTo;
        DateTimeIntervalType _datePeriodType;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Each read is computed afresh: for LastWeek at 12:00 on the 8th it returns 12:00 on the
        /// 1st, and a later read returns a later time. Period types not listed fall into the
        /// default branch and throw.
        /// </summary>
        public DateTime DateFrom
        {
            get
            {
                switch (_datePeriodType)
                {
                    case DateTimeIntervalType.Day:
                        return DateTime.Today;

                    case DateTimeIntervalType.TwentyFourHours:
                        return DateTime.Now.AddDays(-1);

                    case DateTimeIntervalType.LastWeek:
                        return DateTime.Now.AddDays(-7);

                    case DateTimeIntervalType.LastMonth:
                        return DateTime.Now.AddMonths(-1);

                    case DateTimeIntervalType.SpecificPeriod:
                        {
                            // This is not valid situation, so just returning something
                            if (!_dateFrom.HasValue) return DateTime.Now.AddDays(-14);
                            return _dateFrom.Value;
                        }

                    default:
                        {
                            throw new NotImplementedException("This date period type is not implemented");
                        }
                }
            }
            set
            {
                // Drops the whole seconds but keeps milliseconds, so 10:15:42.300 becomes
                // 10:15:00.300. The value is stored whatever the period type, ready for a later
                // switch to SpecificPeriod.
                _dateFrom = value.AddSeconds(-value.Second);
                if (_toRaiseSpecificDateChange)
                    RaiseDateTimeChanged();
            }
        }

        public DateTime DateTo
        {
            get
            {
                // Every preset ends at the current moment; only SpecificPeriod uses the stored end
                // date.
                switch (_datePeriodType)
                {
                    case DateTimeIntervalType.SpecificPeriod:
                        {
                            // This is not valid situation, so just returning something
                            if (!_dateTo.HasValue) return DateTime.Now;
                            return _dateTo.Value;
                        }

                    default: return DateTime.Now;
                }
            }
            set
            {
                // Moves to second 59 of the same minute, so 10:15:42 becomes 10:15:59 and the
                // range covers the whole end minute.
                _dateTo = value.AddSeconds(-value.Second + 59);
                if (_toRaiseSpecificDateChange)
                    RaiseDateTimeChanged();
            }
        }

        public DateTimeIntervalType DatePeriodType
        {
            get
            {
                return _datePeriodType;
            }
            set
            {
                _datePeriodType = value;
                // DateFrom and DateTo change notifications are sent only when switching to
                // SpecificPeriod. DateTimeChanged fires on every assignment, even when the value
                // is unchanged.
                if (value == DateTimeIntervalType.SpecificPeriod)
                {
                    Notify("DateFrom");
                    Notify("DateTo");
                }
                Notify("DatePeriodType");
                RaiseDateTimeChanged();
            }
        }

        #endregion Properties

        #region Ctors

        public DateTimeIntervalControlViewModel(bool toRaiseSpecificDateChange = false, DateTimeIntervalType initialPeriod = DateTimeIntervalType.LastWeek)
        {
            _toRaiseSpecificDateChange = toRaiseSpecificDateChange;
            // Fields are set directly, so construction raises no notifications and no
            // DateTimeChanged.
            _datePeriodType = initialPeriod;
        }

        #endregion Ctors

        #region Methods

        public void RaiseDateTimeChanged()
        {
            if (DateTimeChanged != null)
                DateTimeChanged(this);
        }

        #endregion Methods
    }
}
