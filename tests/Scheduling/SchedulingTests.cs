using System;
using System.Threading;
using Torritix.QuickConnect.Scheduling;
using Torritix.QuickConnect.ServiceModel.Internal;
using Xunit;

namespace Torritix.QuickConnect.Tests.Scheduling
{
    public class SchedulingTests
    {
        private class CountingEntry : ScheduleEntry
        {
            public readonly ManualResetEventSlim Started = new ManualResetEventSlim();
            public readonly ManualResetEventSlim Gate = new ManualResetEventSlim(true);
            public int Runs;

            public CountingEntry(Guid id) : base(id) { }

            public override void Execute()
            {
                Interlocked.Increment(ref Runs);
                Started.Set();
                Gate.Wait();
            }
        }

        /// <summary>Next time is always a fixed offset after the base time it is asked with.</summary>
        private class OffsetTimetable : ITimetable
        {
            private readonly TimeSpan offset;
            public OffsetTimetable(TimeSpan offset) { this.offset = offset; }
            public DateTime GetNextTime(DateTime currentTime) { return currentTime + offset; }
        }

        /// <summary>Next time is 50 ms on; the second call, made on the timer tick, is slow.</summary>
        private class SlowSecondCallTimetable : ITimetable
        {
            public readonly ManualResetEventSlim Rearming = new ManualResetEventSlim();
            private int calls;

            public DateTime GetNextTime(DateTime currentTime)
            {
                if (Interlocked.Increment(ref calls) == 2)
                {
                    Rearming.Set();
                    Thread.Sleep(300);
                }
                return currentTime + TimeSpan.FromMilliseconds(50);
            }
        }

        private static ITimetable FarFuture()
        {
            return new DailyTimetable(DateTime.Now.AddDays(1), 1);
        }

        [Fact]
        public void SchedulerRunsJobAtItsTimeThenStopsAndDeletesIt()
        {
            IScheduler scheduler = new Scheduler();
            var entry = new CountingEntry(Guid.NewGuid());
            ISchedulerJob job = scheduler.CreateSchedulerJob(entry, new HourlyTimetable(DateTime.Now.AddMilliseconds(50), 1, 0));

            scheduler.Run(job);

            Assert.True(entry.Started.Wait(5000));
            Assert.Same(job, scheduler.GetSchedulerJobByEntry(new CountingEntry(entry.Id)));
            scheduler.Stop(job);
            scheduler.DeleteSchedulerJob(job);
            Assert.False(scheduler.IsEntryUnderScheduler(entry));
            Assert.Empty(scheduler.SchedulerJobs);
        }

        [Fact]
        public void SchedulerKeepsOneJobPerEntryAndRejectsUnknownEntries()
        {
            IScheduler scheduler = new Scheduler();
            Guid id = Guid.NewGuid();
            ISchedulerJob job = scheduler.CreateSchedulerJob(new CountingEntry(id), FarFuture());

            Assert.Throws<InvalidOperationException>(() => scheduler.CreateSchedulerJob(new CountingEntry(id), FarFuture()));
            scheduler.DeleteSchedulerJob(job);
            Assert.Throws<InvalidOperationException>(() => scheduler.DeleteSchedulerJob(job));
            Assert.Throws<InvalidOperationException>(() => scheduler.GetSchedulerJobByEntry(new CountingEntry(id)));
        }

        [Fact]
        public void ScheduleRejectsDuplicateAndUnknownRegistrations()
        {
            var schedule = new Schedule(FarFuture());
            Guid id = Guid.NewGuid();
            schedule.Register(new CountingEntry(id));

            Assert.Throws<ArgumentException>(() => schedule.Register(new CountingEntry(id)));
            schedule.Unregister(new CountingEntry(id));
            Assert.Throws<ArgumentException>(() => schedule.Unregister(new CountingEntry(id)));
            Assert.Empty(schedule.ScheduleEntries);
        }

        [Fact]
        public void RunAndStopFollowTheActiveState()
        {
            var schedule = new Schedule(FarFuture());

            Assert.Throws<InvalidOperationException>(() => schedule.Stop());
            Assert.Throws<InvalidOperationException>(() => schedule.Cancel());
            schedule.Run();
            Assert.True(schedule.IsActive);
            Assert.Throws<InvalidOperationException>(() => schedule.Run());
            schedule.Stop();
            Assert.False(schedule.IsActive);
        }

        [Fact]
        public void StopDuringATickKeepsTheTimerStopped()
        {
            var timetable = new SlowSecondCallTimetable();
            var schedule = new Schedule(timetable);
            var entry = new CountingEntry(Guid.NewGuid());
            schedule.Register(entry);

            schedule.Run();
            Assert.True(timetable.Rearming.Wait(5000));
            schedule.Stop();
            Thread.Sleep(500);

            Assert.False(schedule.IsTimerActive);
            Assert.Equal(1, entry.Runs);
        }

        [Fact]
        public void NextTimeInThePastLeavesTimerDisarmed()
        {
            var schedule = new Schedule(new OffsetTimetable(TimeSpan.FromSeconds(-2)));

            schedule.Run();

            Assert.False(schedule.IsTimerActive);
        }

        [Fact]
        public void RunningEntryIsSkippedOnLaterTicksAndCancelAbortsIt()
        {
            var schedule = new Schedule(new OffsetTimetable(TimeSpan.FromMilliseconds(20)));
            var entry = new CountingEntry(Guid.NewGuid());
            entry.Gate.Reset();
            schedule.Register(entry);

            schedule.Run();
            Assert.True(entry.Started.Wait(5000));
            Thread.Sleep(150);
            Assert.Equal(1, entry.Runs);

            schedule.Cancel();
            Assert.False(schedule.IsTimerActive);
            SpinWait.SpinUntil(() => !schedule.IsActive, 5000);
            Assert.False(schedule.IsActive);
        }

        [Theory]
        // hourly, every 1 h 30 min
        [InlineData("h", "2020-01-01 10:00", "2020-01-01 09:00", "2020-01-01 10:00")]
        [InlineData("h", "2020-01-01 10:00", "2020-01-01 10:00", "2020-01-01 11:30")]
        [InlineData("h", "2020-01-01 10:00", "2020-01-01 13:00", "2020-01-01 14:30")]
        [InlineData("h", "2020-01-01 10:00", "2020-01-01 13:20", "2020-01-01 14:30")]
        // daily, every 2 days
        [InlineData("d", "2020-01-01 08:00", "2020-01-02 20:00", "2020-01-03 08:00")]
        [InlineData("d", "2020-01-01 08:00", "2020-01-05 12:00", "2020-01-07 08:00")]
        // weekly, every week
        [InlineData("w", "2020-01-01 10:00", "2020-01-20 07:00", "2020-01-22 10:00")]
        public void TimetableGivesNextTimeAlignedToStart(string kind, string start, string now, string expected)
        {
            DateTime startTime = DateTime.Parse(start);
            ITimetable timetable = kind == "h" ? new HourlyTimetable(startTime, 1, 30)
                : kind == "d" ? (ITimetable)new DailyTimetable(startTime, 2) : new WeeklyTimetable(startTime, 1);

            Assert.Equal(DateTime.Parse(expected), timetable.GetNextTime(DateTime.Parse(now)));
        }

        [Fact]
        public void TimetableWithZeroPeriodThrows()
        {
            var start = new DateTime(2020, 1, 1);

            Assert.Throws<ArgumentOutOfRangeException>(() => new DailyTimetable(start, 0).GetNextTime(start.AddHours(1)));
            Assert.Throws<ArgumentOutOfRangeException>(() => new HourlyTimetable(start, 0, 0).GetNextTime(start.AddHours(1)));
        }
    }
}
