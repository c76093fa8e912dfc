/*
 * Runs an action repeatedly with a pause between runs, using a non-repeating System.Timers.Timer
 * and a QueuedActionWorker. When the timer fires, the action is handed to the worker through
 * AppendWorkQueue. By default, the wrapper re-arms the timer after the action returns, so each
 * interval counts from the end of the previous run. syncPoint records the state: 0 idle, 1 armed,
 * -1 closed.
 */
using System;
using System.Threading;
using System.Timers;
using Torritix.QuickConnect.Common.LongOperation;
using NLog;

namespace Torritix.QuickConnect.Common.Tools
{
	public class SimpleTimer
	{
		private static readonly Logger log = LogManager.GetCurrentClassLogger();
		private int syncPoint;
		private System.Timers.Timer timer;
		private QueuedActionWorker worker;
		private bool restartTimerAfterAction;

		public SimpleTimer(Action timerAction, TimeSpan spreadTime)
			: this(timerAction, spreadTime, true)
		{
		}
		public SimpleTimer(Action timerAction, TimeSpan spreadTime, bool restartTimerAfterAction)
		{
			log.Debug("{");
			try
			{
				this.restartTimerAfterAction = restartTimerAfterAction;
				worker = new QueuedActionWorker(new NoArgLongOperation(lo => TimerActionWrapper(timerAction)));
				timer = new System.Timers.Timer();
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
			// Only the change from 0 to 1 arms the timer. A second Start while armed, or any Start
			// after Close, does nothing.
			if (Interlocked.CompareExchange(ref syncPoint, 1, 0) == 0)
			{
				log.Debug("Start SimpleTimer");
				timer.Start();
			}
		}

		/// <summary>
		/// Resets only 1 to 0, so a closed timer keeps -1 and cannot be restarted.
		/// </summary>
		public void Stop() { timer.Stop(); Interlocked.CompareExchange(ref syncPoint, 0, 1); }

		public void Close()
		{
			log.Debug("{");
			try
			{
				// Setting -1 makes later Start calls, including the one the wrapper makes after an
				// action, fail the compare.
				syncPoint = -1;
				timer.Dispose();
				worker.Close();
			}
			finally
			{
				log.Debug("}");
			}
		}

		public void ForceExecuteAction ()
		{
			log.Debug("ForceExecuteAction");
			worker.AppendWorkQueue();
		}

		private void OnElapsedEventHandler(object sender, ElapsedEventArgs e)
		{
			log.Debug("In SimpleTimer proc");
			// Cleared on firing so the Start made after the action can arm the timer again.
			// ForceExecuteAction leaves syncPoint alone.
			Interlocked.Exchange(ref syncPoint, 0);
			worker.AppendWorkQueue();
		}

		private void TimerActionWrapper (Action timerAction)
		{
			try
			{
				timerAction();
			}
			catch (Exception e)
			{
				// The exception is logged and swallowed, so the timer is still re-armed after a
				// failing action.
				log.DebugException("TimerActionWrapper() exception", e);
			}

			if (restartTimerAfterAction)
				Start ();
		}
	}
}
