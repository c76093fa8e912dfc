/*
 * Runs a set of registered entries on a timetable. A one-shot System.Threading.Timer is armed for
 * the next timetable time; each time it fires, every registered entry whose previous thread has
 * finished is started on a new thread, and then the timer is re-armed from the timetable. The
 * entry-to-thread dictionary is also the lock that orders registration, dispatch, re-arming and
 * stopping. Run throws if the timer is armed or any entry thread is still alive. Stop only disarms
 * the timer, while Cancel also aborts live entry threads.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using NLog;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Scheduling
{
    public class Schedule : ISchedule, IDisposable
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private ITimetable timetable;
        /// <summary>
        /// Created unarmed in Initialize and always armed one-shot, with an infinite period.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// Maps each registered entry to the thread last started for it, or to null before its
        /// first run; it is also the lock object for the shared state.
        /// </summary>
        private IDictionary<IScheduleEntry, Thread> entries; 



        /// <summary>
        /// -1 ms is the timer API's infinite value: as a due time it disarms the timer, and as a
        /// period it makes every arming fire only once.
        /// </summary>
        private static readonly TimeSpan stopTimeSpanValue = new TimeSpan(0, 0, 0, 0, -1);
        private bool timerActive;
        /// <summary>
        /// The last time taken from the timetable; MinValue means none yet, so the first Run plans
        /// from the current time.
        /// </summary>
        private DateTime plannedTime = DateTime.MinValue;


        public bool IsTimerActive
        {
            get { return timerActive; }
            private set { timerActive = value; }
        }

        // thread safety - locks the the dictionary
        public bool IsActive
        {
            get
            {
                // Active means the timer is armed or at least one entry thread is still running,
                // so a stopped schedule stays active until its threads end.
                if (IsTimerActive)
                {
                    return true;
                }

                lock (Entries)
                {
                    foreach (IScheduleEntry entry in Entries.Keys)
                    {

                        Thread value = Entries[entry];
                        
                        if (value != null && value.IsAlive)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        private Timer Timer
        {
            get { return timer; }
        }

        private IDictionary<IScheduleEntry, Thread> Entries
        {
            get { return entries; }
        }

        public Schedule(ITimetable timetable)
        {
            Initialize();
            this.timetable = timetable;
        }

        public IList<IScheduleEntry> ScheduleEntries
        {
            get { return new List<IScheduleEntry>(entries.Keys); }
        }

        public ITimetable Timetable
        {
            get { return timetable; }
        }

        public void Run()
        {
            log.Debug("{");

            if (IsActive)
            {
                throw new InvalidOperationException("Schedule is in active state!");
            }
            SetTimerToNextTime();

            log.Debug("}");
        }

        public void Stop()
        {
            log.Debug("{");
            if (!IsActive)
            {
                throw new InvalidOperationException("Schedule is not in active state!");
            }
            // Only disarms the timer; entry threads already running carry on and keep IsActive
            // true until they end.
            StopTimer();

            log.Debug("}");
        }

        public void Cancel()
        {
            log.Debug("{");

            if (!IsActive)
            {
                throw new InvalidOperationException("Schedule is not in active state!");
            }

            StopTimer();

            lock (Entries)
            {
                foreach (IScheduleEntry entry in Entries.Keys)
                {
                    Thread thread = Entries[entry];
                    if (thread != null && thread.IsAlive)
                    {
                        // Only live threads are aborted; entries keep their thread references, and
                        // the next dispatch replaces them.
                        thread.Abort();
                    }
                }
            }

            log.Debug("}");
        }

        // thread safety
        public void Register(IScheduleEntry scheduledEntry)
        {
            lock (entries)
            {
                if (entries.ContainsKey(scheduledEntry))
                {
                    throw new ArgumentException("ScheduledEntry is already registered!");
                }
                // A null thread marks an entry that has not run yet. Duplicates are decided by the
                // entry's Equals, so two ScheduleEntry objects with the same Id count as one.
                entries.Add(scheduledEntry, null);
            }
        }

        public void Unregister(IScheduleEntry scheduledEntry)
        {
            lock (entries)
            {
                if (!entries.ContainsKey(scheduledEntry))
                {
                    throw new ArgumentException("ScheduledEntry is not registered!");
                }

                // Removing an entry does not stop a thread already running for it, and that thread
                // no longer counts toward IsActive.
                entries.Remove(scheduledEntry);
            }
        }

        public void Dispose()
        {
            // Disposes only the timer; entry threads are left as they are.
            Timer.Dispose();
        }

        private void Initialize()
        {
            // The callback-only constructor creates the timer unarmed, so nothing fires before
            // Run; this is why it can run before the timetable field is set.
            this.timer = new Timer(TimerCallback);
            this.entries = new Dictionary<IScheduleEntry, Thread>();
        }

        private void SetTimer(TimeSpan timespan)
        {
            log.Debug("{");

            log.Debug("now: {0}; timespan: {1}", DateTime.Now, timespan);
            // The period is always infinite, so each arming fires at most once and TimerCallback
            // must re-arm it.
            this.Timer.Change(timespan, stopTimeSpanValue);
            // Only the stop value clears the flag; any real due time, zero included, marks the
            // timer as armed.
            this.IsTimerActive = timespan != stopTimeSpanValue;

            log.Debug("}");
        }

        private void StopTimer()
        {
            log.Debug("{");
            lock (Entries)
            {
                // Held under the entries lock so it cannot interleave with the re-arm block in
                // TimerCallback: either the callback re-arms first, or it sees IsTimerActive false
                // and leaves the timer stopped.
                SetTimer(stopTimeSpanValue);
            }
            log.Debug("}");
        }

        /// <summary>
        /// Sets the timer to the next time the schedule entries need to be executed.
        /// The timespan is the time delta between the current time and the next planned time of the timetable.
        /// </summary>
        private void SetTimerToNextTime()
        {
            DateTime currentTime = DateTime.Now;

            // Planning from the later of now and the last planned time keeps the timetable from
            // being asked from a point before the slot just fired; for example, a timer firing at
            // 09:59:59.990 for a 10:00:00 plan asks from 10:00:00.
            DateTime baseTime = currentTime > plannedTime ? currentTime : plannedTime;

            DateTime scheduledTime = this.Timetable.GetNextTime(baseTime);

            TimeSpan timespan = scheduledTime - currentTime;
            // A next time that is not in the future becomes the stop value, which disarms the
            // timer and ends the schedule; for example, a next time equal to now gives zero and
            // stops it.
            timespan = timespan > TimeSpan.Zero ? timespan : new TimeSpan(0, 0, 0, 0, -1);

            log.Debug("currentTime: {0}; timespan: {1}", currentTime, timespan);

            this.plannedTime = scheduledTime;

            this.SetTimer(timespan);
        }

        /// <summary>
        /// Handles the timer callback.
        /// Executes the registered <see cref="IScheduleEntry"/> instances.
        /// </summary>
        /// <param name="state">The state.</param>
        private void TimerCallback(object state)
        {
            log.Debug("{");
            try
            {
                lock (Entries)
                {
                    // Iterates over a copy of the keys because the loop writes new threads back
                    // into the dictionary, which would break enumeration of the live key
                    // collection.
                    foreach (IScheduleEntry entry in new List<IScheduleEntry>(Entries.Keys))
                    {
                        Thread thread = Entries[entry];             
                        // An entry whose previous run is still going is skipped, so one entry
                        // never runs on two threads at once.
                        if (thread != null && thread.IsAlive)
                        {
                            log.Debug("Skip this entry because the thread for this one is alive!");
                            continue;
                        }

                        thread = new Thread(entry.Execute);
                        thread.Start();
                        Entries[entry] = thread;
                    }  
                }

                // Re-arming happens after dispatch, in a separate lock, and only while the timer
                // has not been stopped. A timetable failure is logged and leaves the timer stopped.
                lock (Entries)
                {
                    if (IsTimerActive)
                    {
                        SetTimerToNextTime();
                    }
                }

                if (log.IsDebugEnabled)
                {
                    // Runs outside the lock and reads a thread for every listed entry, which
                    // dispatch has just assigned to each one.
                    TraceScheduleState();
                }
            }
            catch (Exception ex)
            {
                // Catches everything so that no exception escapes onto the timer's thread pool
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
            log.Debug("Entries info (Count: {0}): ", Entries.Count);

            foreach (IScheduleEntry entry in Entries.Keys)
            {
                log.Debug("entry: {0}; ManagedThreadId: {1}; IsAlive: {2}", entry.ToString(), Entries[entry].ManagedThreadId, Entries[entry].IsAlive);
            }
        }
    }
}
