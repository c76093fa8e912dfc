using System;
using Torritix.QuickConnect.UI.UICommon.CommonControls;
using Torritix.QuickConnect.UI.UICommon.CommonControls.ViewModels;
using Xunit;

namespace Torritix.QuickConnect.Tests.UICommon
{
    public class CommonControlsTests
    {
        [Theory]
        [InlineData("5", true, 6)]
        [InlineData("12", true, 1)]
        [InlineData("1", false, 12)]
        [InlineData("40", false, 11)]
        [InlineData("-3", true, 2)]
        [InlineData("", false, 12)]
        public void NumericStepWrapsAtTheBounds(string text, bool up, int expected)
        {
            Assert.Equal(expected, MathUtil.IncrementDecrementNumber(text, 1, 12, up));
        }

        [Fact]
        public void SpecificPeriodKeepsWholeMinutesOfTheChosenDates()
        {
            var vm = new DateTimeIntervalControlViewModel(false, DateTimeIntervalType.SpecificPeriod);
            vm.DateFrom = new DateTime(2020, 3, 1, 10, 15, 42);
            vm.DateTo = new DateTime(2020, 3, 2, 18, 30, 7);

            Assert.Equal(new DateTime(2020, 3, 1, 10, 15, 0), vm.DateFrom);
            Assert.Equal(new DateTime(2020, 3, 2, 18, 30, 59), vm.DateTo);
        }

        [Fact]
        public void PresetPeriodIgnoresChosenDatesAndEndsNow()
        {
            var vm = new DateTimeIntervalControlViewModel();
            vm.DateFrom = new DateTime(2000, 1, 1);
            DateTime now = DateTime.Now;

            Assert.InRange(vm.DateFrom, now.AddDays(-7).AddMinutes(-1), now.AddDays(-7).AddMinutes(1));
            Assert.InRange(vm.DateTo, now.AddMinutes(-1), now.AddMinutes(1));

            vm.DatePeriodType = DateTimeIntervalType.Day;
            Assert.Equal(DateTime.Today, vm.DateFrom);
        }

        [Theory]
        [InlineData(true, 2)]
        [InlineData(false, 1)]
        public void DateChangesAreReportedOnlyWhenAskedFor(bool raiseOnDates, int expectedChanges)
        {
            var vm = new DateTimeIntervalControlViewModel(raiseOnDates);
            int changes = 0;
            vm.DateTimeChanged += v => changes++;

            vm.DateFrom = DateTime.Now;
            vm.DatePeriodType = DateTimeIntervalType.LastMonth;

            Assert.Equal(expectedChanges, changes);
        }
    }
}
