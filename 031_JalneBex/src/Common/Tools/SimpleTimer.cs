/*
 * Runs an action repeatedly with a spacing interval, using a one-shot timer whose expiry hands the
 * action to a LongOperation worker. syncPoint records 0 for stopped, 1 for started and -1 for
 * closed; Start only moves it from 0 to 1. With restartTimerAfterAction set, the wrapper calls
 * Start again after each run, so the interval counts from the end of one run to the next rather
 * than at a fixed rate.
 */
using System;
using System.Threading;
using System.Timers;
using NLog;

namespace JalneBex.Common.Tools
{
    public class SimpleTimer
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 0 stopped, 1 running, -1 closed; changed with Interlocked except in Close.
        /// </summary>
        private int syncPoint;
        private System.Timers.Timer timer;
        private LongOperation.QueuedActionWorker worker;
        private bool restartTimerAfterAction;

        public SimpleTimer(Action timerAction, TimeSpan spreadTime)
            : this(timerAction, spreadTime, true)
        {
        }

        public SimpleTimer(Action timerAction, TimeSpan spreadTime, bool restartTimerAfterAction)
        {
            syncPoint = 0;
            log.Debug("{");
            try
            {
                this.restartTimerAfterAction = restartTimerAfterAction;
                worker = new LongOperation.QueuedActionWorker(new LongOperation.NoArgLongOperation(lo => TimerActionWrapper(timerAction)));
                timer = new System.Timers.Timer();
                // One-shot: each new interval comes only from another Start.
                timer.AutoReset = false;
                timer.Interval = spreadTime.TotalMilliseconds;
                timer.Elapsed += OnElapsedEventHandler;
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void Start()
        {
            // Once Close has set -1, the exchange fails and Start does nothing.
            if (Interlocked.CompareExchange(ref syncPoint, 1, 0) == 0)
            {
                log.Debug("Start SimpleTimer");
                timer.Start();
            }
        }

        public void Stop()
        {
            timer.Stop();
            // Moves only from 1 to 0, so a closed timer stays closed.
            Interlocked.CompareExchange(ref syncPoint, 0, 1);
        }

        public void Close()
        {
            log.Debug("{");
            try
            {
                // Set before disposal so the action's restart call cannot restart the timer.
                syncPoint = -1;
                timer.Dispose();
                worker.Close();
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void ForceExecuteAction()
        {
            log.Debug("ForceExecuteAction");
            // Runs the action outside the schedule; with restarts on, it also rearms the timer
            // once it finishes.
            worker.AppendWorkQueue();
        }

        private void OnElapsedEventHandler(object sender, ElapsedEventArgs e)
        {
            log.Debug("In SimpleTimer proc");
            // Resets to 0 so the Start made after the action can rearm the timer.
            Interlocked.Exchange(ref syncPoint, 0);
            worker.AppendWorkQueue();
        }

        private void TimerActionWrapper(Action timerAction)
        {
            try
            {
                timerAction();
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, so the timer keeps restarting after a failed run.
                log.DebugException("TimerActionWrapper() exception", ex);
            }
            if (restartTimerAfterAction)
            {
                Start();
            }
        }
    }
}
