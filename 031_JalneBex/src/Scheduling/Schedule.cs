/*
 * Runs registered entries on a timetable using one System.Threading.Timer that fires once per
 * arming. Run arms the timer for the timetable's next time. Each firing starts a new thread for
 * every entry whose previous thread is not alive, then re-arms the timer for the following time.
 * The entries dictionary maps each entry to its latest thread and is locked by registration,
 * IsActive, Cancel and the callback. Stop and the callback's re-arm step both lock on the timer,
 * so a stop is not undone by a firing already in progress. Run is allowed only while inactive;
 * Stop and Cancel only while active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using Logger = NLog.Logger;

namespace JalneBex.Scheduling
{
    /// <summary>
    /// Represents the schedule class object, which executes the <see cref="IScheduleEntry"/> on every step
    /// </summary>
    public class Schedule : ISchedule 
    {
        #region Private fields

        private readonly ITimetable timetable;
        private          Timer      timer;
        /// <summary>
        /// Maps each registered entry to the thread of its latest run; null means the entry has not
        /// been started since it was registered.
        /// </summary>
        private          IDictionary<IScheduleEntry, Thread> entries;
        /// <summary>
        /// True while the timer has a finite due time. It is set only in SetTimer and is not
        /// cleared when the timer fires, so the callback can tell a requested stop from a normal
        /// firing.
        /// </summary>
        private          bool       timerActive;

        private static readonly Logger log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// This is -1 ms, which Timer.Change treats as infinite. As a due time it disarms the
        /// timer; as the period it makes each arming fire only once. GetTimeSpanUpToNextTime
        /// returns the same value when there is no future time, which then stops the schedule.
        /// </summary>
        private static readonly TimeSpan stopTimeSpanValue = new TimeSpan(0, 0, 0, 0, -1);

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes new instance of <see cref="Schedule"/> method with given timetable
        /// </summary>
        /// <param name="timetable"></param>
        public Schedule(ITimetable timetable)
        {
            // Creates the timer without a due time, so nothing fires until Run arms it.
            Initialize();

            this.timetable = timetable;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the list of scheduled entries
        /// </summary>
        public IList<IScheduleEntry> ScheduleEntries
        {
            // Returns a copy of the keys, so changing the returned list does not change
            // registration.
            get { return new List<IScheduleEntry>(this.entries.Keys); }
        }

        /// <summary>
        /// Gets the timetable for schedule
        /// </summary>
        public ITimetable        Timetable
        {
            get { return this.timetable; }
        }

        /// <summary>
        /// Gets flag which indicates whether the schedule timer is active
        /// </summary>
        public bool              IsTimerActive
        {
            get { return this.timerActive;}
            private set { this.timerActive = value;}
        }

        /// <summary>
        /// Gets flag which indicates whether the schedule is active
        /// </summary>
        public bool              IsActive
        {
            get
            {
                // The schedule counts as active while the timer is armed or while any entry's
                // latest thread is still alive. After Stop it therefore stays active until running
                // entries finish, and Run keeps throwing until then.
                bool active = IsTimerActive;
                if (!active)
                {
                    lock (Entries)
                    {
                        foreach (var scheduleEntry in this.Entries.Keys)
                        {
                            var thread = this.Entries[scheduleEntry];
                            if ( thread == null )
                                continue;

                            if ( !thread.IsAlive )
                                continue;

                            active = true;
                            break;
                        }
                    }
                }

                return active;
            }
        }

        #endregion

        #region Private properties

        /// <summary>
        /// Gets the timer
        /// </summary>
        private Timer                          Timer
        {
            get { return this.timer; }
        }

        /// <summary>
        /// Gets the entry collection
        /// </summary>
        private IDictionary<IScheduleEntry, Thread> Entries
        {
            get { return this.entries; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Sets schedule states to running
        /// </summary>
        public void  Run()
        {
            log.Debug("{");

            if ( IsActive )
            {
                throw new InvalidOperationException("Schedule is in active state!");
            }

            // If the timetable's next time is not after now, this is -1 ms, and SetTimer leaves
            // the timer disarmed with IsTimerActive false.
            var timespanUptoNextTime = GetTimeSpanUpToNextTime(DateTime.Now);

            SetTimer(timespanUptoNextTime);

            log.Debug("}");
        }

        /// <summary>
        /// Sets schedule state to stopped
        /// </summary>
        public void  Stop()
        {
            log.Debug("{");

            if ( !IsActive )
            {
                throw new InvalidOperationException("Schedule is not in active state!");
            }

            // Only disarms the timer; threads already started keep running.
            StopTimer();

            log.Debug("}");
        }

        /// <summary>
        /// Sets schedule state to stopped with abortion of not finished scheduled entries
        /// </summary>
        public void  Cancel()
        {
            log.Debug("{");

            if ( !IsActive )
            {
                throw new InvalidOperationException("Schedule is not in active state!");
            }

            StopTimer();

            // After the timer is disarmed, Abort is called on every entry thread that is still
            // alive; entries with no thread or a finished thread are skipped.
            lock (Entries)
            {
                foreach (IScheduleEntry scheduledEntry in this.Entries.Keys)
                {
                    var thread = this.Entries[scheduledEntry];

                    if ( thread == null )
                        continue;

                    if ( !thread.IsAlive )
                        continue;

                    thread.Abort();
                }
            }

            log.Debug("}");
        }

        /// <summary>
        /// Registers the <see cref="IScheduleEntry"/> for execution
        /// </summary>
        /// <param name="scheduledEntry"></param>
        public void Register(IScheduleEntry scheduledEntry)
        {
            lock ( this.entries )
            {
                // A duplicate registration throws ArgumentException; a new entry starts with no
                // thread.
                if ( this.entries.ContainsKey(scheduledEntry) )
                {
                    throw new ArgumentException("ScheduledEntry is already registered!");
                }

                this.entries.Add(scheduledEntry, null);
            }
        }

        /// <summary>
        /// Unregisters the given <see cref="IScheduleEntry"/>
        /// </summary>
        /// <param name="scheduledEntry"></param>
        public void Unregister(IScheduleEntry scheduledEntry)
        {
            lock ( this.entries )
            {
                // Unregistering an entry that is not registered does nothing.
                if ( !this.entries.ContainsKey(scheduledEntry) )
                {
                    return;
                }

                this.entries.Remove(scheduledEntry);
            }
        }

        /// <summary>
        /// Disposes the resources
        /// </summary>
        public void Dispose()
        {
            // Disposes only the timer; entry threads are left as they are.
            Timer.Dispose();
        }

        #endregion

        #region Private methods

        private void Initialize()
        {
            this.timer = new Timer(TimerCallback);
            this.entries = new Dictionary<IScheduleEntry, Thread>();
        }

        private void SetTimer(TimeSpan timespan)
        {
            log.Debug("{");
            log.Debug("now: {0}; timespan: {1}", DateTime.Now, timespan);

            // The period is always -1 ms, so the timer fires once per call and TimerCallback
            // re-arms it.
            Timer.Change(timespan, stopTimeSpanValue);
            // For example, SetTimer(TimeSpan.FromMinutes(5)) sets the flag to true and
            // SetTimer(stopTimeSpanValue) sets it to false.
            IsTimerActive = timespan != stopTimeSpanValue;

            log.Debug("}");
        }

        private void StopTimer()
        {
            log.Debug("{");

            // Shares the timer lock with the callback's re-arm step. A stop either comes before
            // the callback checks IsTimerActive and prevents the re-arm, or comes after it and
            // disarms the new due time.
            lock (Timer)
            {
                SetTimer(stopTimeSpanValue);
            }

            log.Debug("}");
        }

        private TimeSpan GetTimeSpanUpToNextTime(DateTime currentTime)
        {
            DateTime nextTime = Timetable.GetNextTime(currentTime);
            
            var timespan = nextTime - currentTime;
            // A zero or negative gap becomes -1 ms, which disarms the timer. For example, a next
            // time of 10:00 with a current time of 10:00 gives zero, so the schedule stops instead
            // of firing at once.
            timespan = timespan > TimeSpan.Zero ? timespan : new TimeSpan(0, 0, 0, 0, -1);

            log.Debug("currentTime: {0}; timespan: {1}", currentTime, timespan);

            return timespan;
        }

        #endregion
        
        #region callbacks

        private void TimerCallback(object state)
        {
            log.Debug("{");

            try
            {
                lock (Entries)
                {
                    // Creating copy of the entries list for preventing of Enumerator invalidation
                    var scheduleEntries = new List<IScheduleEntry>(Entries.Keys);

                    // executing ScheduleEntries
                    foreach (IScheduleEntry entry in scheduleEntries)
                    {
                        var thread = Entries[entry];

                        // An entry still running from an earlier firing is skipped, so this
                        // schedule never runs one entry twice at the same time.
                        if (thread != null && thread.IsAlive)
                        {
                            log.Debug("Skip this entry because the thread for this one is alive!");
                            continue;
                        }

                        // Each run gets a new thread. Its reference is stored so that IsActive,
                        // Cancel and the next firing can check it.
                        thread = new Thread(entry.Execute);
                        thread.Start();

                        Entries[entry] = thread;
                    }
                }

                // Getting the timespan up to next time
                var timespanUptoNextTime = GetTimeSpanUpToNextTime(DateTime.Now);

                // setting the timer for next execution time
                lock (Timer)
                {
                    // Re-arms only if Stop or Cancel has not cleared the flag since this firing.
                    if (IsTimerActive)
                    {
                        SetTimer(timespanUptoNextTime);
                    }
                }

                if (log.IsDebugEnabled)
                {
                    TraceScheduleState();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so they do not escape the timer's
                // thread.
                log.ErrorException("Failed!", ex);
            }
            finally
            {
                log.Debug("}");
            }
        }

        private void TraceScheduleState()
        {
            log.Debug("Entries info (Count: {0}): ", this.Entries.Count);

            foreach (var entry in this.Entries.Keys)
            {
                log.Debug("entry: {0}; ManagedThreadId: {1}; IsAlive: {2}", entry.ToString(),
                          this.Entries[entry].ManagedThreadId, this.Entries[entry].IsAlive);
            }
        }

        #endregion
    }
}
