/*
 * Runs a delegate on a background worker while the calling thread waits, and shows a modal splash
 * window only if the work takes longer than 200 ms. The public overloads wrap a delegate and its
 * arguments in an executor, so one private Process path serves every arity. A WorkContext carries
 * the executor, a completion event and any caught exception between threads, and the caller
 * finally rethrows that exception. A shared flag keeps the splash open until the code itself
 * allows it to close.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using NLog;

namespace Torritix.QuickConnect.UI
{
    public static class LongOperation
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();


        public static void Process(ParamlessDelegate del, Window splash)
        {
            Process(new ParamlessDelegateExecutor(del), splash);
        }

        public static void Process<T>(OneParamDelegate<T> del, T param, Window splash)
        {
            Process(new OneParamDelegateExecutor<T>(del, param), splash);
        }

        public static void Process<T, U>(TwoParamDelegate<T, U> del, T param1, U param2, Window splash)
        {
            Process(new TwoParamDelegateExecutor<T, U>(del, param1, param2), splash);
        }

        /// <summary>
        /// Blocks the caller until the work finishes. Example: work lasting 50 ms ends inside the
        /// 200 ms wait, so the splash is closed without ever being shown; work lasting 5 s makes
        /// the splash appear until RunWorkerCompleted closes it.
        /// </summary>
        private static void Process(DelegateExecutor delegateExecutor, Window splash)
        {
            if (splash == null)
            {
                throw new ArgumentNullException("splash");
            }
            // Captured by both handlers below; while false, any attempt to close the splash, for
            // example by the user, is cancelled.
            bool canCloseSplash = false;
            splash.Closing += new CancelEventHandler(
                delegate(Object sender, CancelEventArgs e)
                {
                    e.Cancel = !canCloseSplash;
                }
            );

            using (BackgroundWorker worker = new BackgroundWorker())
            {
                using (ManualResetEvent completedEvent = new ManualResetEvent(false))
                {
                    worker.DoWork += new DoWorkEventHandler(worker_DoWork);
                    // RunWorkerCompleted is raised through the caller's synchronization context,
                    // so on a UI thread it runs once the dispatcher pumps, such as inside
                    // ShowDialog. Setting DialogResult ends ShowDialog, and the IsVisible check
                    // skips this when the splash was closed without being shown.
                    worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                        delegate(Object sender, RunWorkerCompletedEventArgs e)
                        {
                            if (splash.IsVisible)
                            {
                                canCloseSplash = true;
                                splash.DialogResult = true;
                            }
                        }
                    );

                    WorkContext workContext = new WorkContext();
                    workContext.WorkExecutor = delegateExecutor;
                    workContext.CompletedEvent = completedEvent;

                    worker.RunWorkerAsync(workContext);
                    // Waits briefly so short jobs finish without the splash flashing on screen.
                    if (!completedEvent.WaitOne(200, true))
                    {
                        try
                        {
                            Window owner = Torritix.QuickConnect.UnifiedConnectorModel.UI.WindowHelper.LastOpenedPage;
                            // A window cannot be its own owner, so Owner is assigned only when the
                            // last opened page is some other window.
                            if (owner != splash) splash.Owner = Torritix.QuickConnect.UnifiedConnectorModel.UI.WindowHelper.LastOpenedPage;
                            splash.ShowDialog();
                        }
                        catch
                        {
                            // exception can be due to the job being completed and the splash window being already closed
                            // in this case, WaitOne shouldn't wait
                            completedEvent.WaitOne();
                        }
                    }
                    else
                    {
                        // the job has completed before the wait timeout => close the splash window immediately
                        canCloseSplash = true;
                        splash.Close();
                    }

                    // Errors thrown by the delegate are caught on the worker thread, then logged
                    // and rethrown here, on the calling thread.
                    if (workContext.WorkError != null)
                    {
                        Log.WarnException("Failed!", workContext.WorkError);
                        throw workContext.WorkError;
                    }
                }
            }
        }

        private static void SetWindowOpacity(Window wnd, double opacity)
        {
            if (wnd != null) wnd.Opacity = opacity;
        }

        /// <summary>
        /// Runs on the worker thread. The finally block sets the event even when the delegate
        /// throws, so the caller's wait always ends.
        /// </summary>
        private static void worker_DoWork(Object sender, DoWorkEventArgs e)
        {
            WorkContext context = e.Argument as WorkContext;

            try
            {
                context.WorkExecutor.Execute();
            }
            catch (Exception ex)
            {
                context.WorkError = ex;
            }
            finally
            {
                context.CompletedEvent.Set();
            }
        }

        /// <summary>
        /// Shared between the calling thread and the worker. WorkError is written before
        /// CompletedEvent is set, and read only after the wait has returned.
        /// </summary>
        private class WorkContext
        {
            public DelegateExecutor WorkExecutor;
            public ManualResetEvent CompletedEvent;
            public Exception WorkError;
        }

        public delegate void ParamlessDelegate();
        public delegate void OneParamDelegate<T>(T param);
        public delegate void TwoParamDelegate<T, U>(T param1, U param2);

        /// <summary>
        /// Binds a delegate to its arguments, so the worker can call Execute without knowing the
        /// delegate's arity.
        /// </summary>
        private abstract class DelegateExecutor
        {
            public abstract void Execute();
        }

        private class ParamlessDelegateExecutor : DelegateExecutor
        {
            private readonly ParamlessDelegate del;
            public ParamlessDelegateExecutor(ParamlessDelegate del)
            {
                this.del = del;
            }
            public override void Execute()
            {
                del();
            }
        }

        private class OneParamDelegateExecutor<T> : DelegateExecutor
        {
            private readonly OneParamDelegate<T> del;
            private readonly T param;
            public OneParamDelegateExecutor(OneParamDelegate<T> del, T param)
            {
                this.del = del;
                this.param = param;
            }
            public override void Execute()
            {
                del(param);
            }
        }
        private class TwoParamDelegateExecutor<T, U> : DelegateExecutor
        {
            private readonly TwoParamDelegate<T, U> del;
            private readonly T param1;
            private readonly U param2;
            public TwoParamDelegateExecutor(TwoParamDelegate<T, U> del, T param1, U param2)
            {
                this.del = del;
                this.param1 = param1;
                this.param2 = param2;
            }
            public override void Execute()
            {
                del(param1, param2);
            }
        }
    }
}
