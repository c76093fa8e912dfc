using System.Collections.Generic;

using NLog;

namespace Torritix.QuickConnect.Server.Execution.ExecutionBase
{
    /// <summary>
    /// Runs its items one after another on the calling thread; a failing item ends the run with
    /// its exception, and Stop is passed on to the item now running.
    /// </summary>
    internal abstract class OneByOneExecutor<TExecutable> : ExecutionBaseImpl
        where TExecutable : class, IExecutionBase
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly object currentLock = new object();
        private TExecutable current;

        public abstract IEnumerable<TExecutable> ExecutablesToExecute { get; }

        public override void Execute()
        {
            foreach (var executable in ExecutablesToExecute)
            {
                lock (currentLock)
                {
                    if (shouldStop)
                    {
                        break;
                    }
                    current = executable;
                }

                OnPreExecute(executable);
                try
                {
                    executable.Execute();
                }
                finally
                {
                    OnPostExecute(executable);
                    lock (currentLock)
                    {
                        current = null;
                    }
                }
            }
        }

        public override void Stop()
        {
            TExecutable running;
            lock (currentLock)
            {
                base.Stop();
                running = current;
            }
            if (running != null)
            {
                running.Stop();
            }
        }

        protected virtual void OnPreExecute(TExecutable item)
        {
            log.Debug("Execute: {0}", item.ToString());
        }

        protected virtual void OnPostExecute(TExecutable item)
        {
            log.Debug("Execution finished: {0}", item.ToString());
        }
    }
}
