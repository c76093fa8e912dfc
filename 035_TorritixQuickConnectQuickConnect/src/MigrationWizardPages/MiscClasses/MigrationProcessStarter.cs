/*
 * Runs a MigrationManager on a dedicated background thread and passes its progress and final
 * status back through a UI dispatcher. The constructor only builds the thread; Start launches it,
 * and the manager is created inside that thread, so Stop must follow Start. Each progress event
 * and the final status are delivered through Dispatcher.Invoke.
 */
using System;
using System.Threading;
using Torritix.QuickConnect.Migration;

namespace Torritix.QuickConnect.QuickConnectMigration.MigrationWizardPages.MiscClasses
{
	internal class MigrationProcessStarter
	{
		private MigrationContext _context;

		private System.Windows.Threading.Dispatcher _logPageDispatcher;
		private Action<MigrationProgressEventArgs> _handler;
		private Action<MigrationRunStatuses> _finishHandler;

		private Thread _thread;
		private MigrationManager _manager;

		public MigrationProcessStarter(MigrationContext context, System.Windows.Threading.Dispatcher dispatcher, Action<MigrationProgressEventArgs> handler, Action<MigrationRunStatuses> finishHandler)
		{
			_handler = handler;
			_finishHandler = finishHandler;
			_logPageDispatcher = dispatcher;
			_context = context;
			_thread = new Thread(new ThreadStart(() =>
			{
				_manager = new MigrationManager(context);
				_manager.MigrationProgress += MigrationEventCatchHandler;
				var status = MigrationRunStatuses.Running;
				try
				{
					_manager.StartMigration();
					// After a normal return, IsStopped separates a run halted through Stop
					// (Aborted) from a completed one.
					status = _manager.IsStopped ? MigrationRunStatuses.Aborted : MigrationRunStatuses.CompletedSuccess;
				}
				catch
				{
					// Any exception is reported only as CompletedError; the exception itself is
					// not passed on.
					status = MigrationRunStatuses.CompletedError;
				}
				finally
				{
					// Unsubscribing in finally ends progress delivery whether the run returned or
					// threw.
					_manager.MigrationProgress -= MigrationEventCatchHandler;
				}
				if (_finishHandler != null)
				{
					// Invoke blocks the worker thread until the UI thread has run the finish
					// handler.
					_logPageDispatcher.Invoke(_finishHandler, System.Windows.Threading.DispatcherPriority.Normal, status);
				}
			}));
		}

		public void Start()
		{
			if (_thread != null)
			{
				_thread.Start();
			}
		}

		public void Stop()
		{
			_manager.StopMigration();
		}

		private void MigrationEventCatchHandler(object o, MigrationProgressEventArgs e)
		{
			RefreshLog(e);
		}
		private void RefreshLog(MigrationProgressEventArgs arg)
		{
			if (_handler != null)
			{
				// Because Invoke is synchronous, the migration waits for each log update to be
				// handled on the UI thread.
				_logPageDispatcher.Invoke(_handler, System.Windows.Threading.DispatcherPriority.Normal, arg);
			}
		}
	}
}
