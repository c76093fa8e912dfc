using System;
using System.Collections.Generic;
using System.Threading;
using NLog;

namespace Torritix.QuickConnect.UI.UICommon
{
    /// <summary>
    /// Walks a (slow) sequence on a worker thread and hands each item to a callback on the thread
    /// that started the walk (through its SynchronizationContext, i.e. the UI dispatcher; inline
    /// when the starter has none). Starting again or Stop abandons the walk in progress: its
    /// remaining items are dropped and it raises no WorkFinished.
    /// </summary>
    public class BackgroundEnumerator<T>
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private int _generation;

        /// <summary>
        /// Raised on the starter's thread after the last item of a walk that ran to its end (or
        /// broke off with an error).
        /// </summary>
        public event EventHandler WorkFinished;

        public void StartEnumerate(IEnumerable<T> source, Action<T> processItem)
        {
            int generation = Interlocked.Increment(ref _generation);
            SynchronizationContext context = SynchronizationContext.Current;
            ThreadPool.QueueUserWorkItem(state => Enumerate(source, processItem, generation, context));
        }

        public void Stop()
        {
            Interlocked.Increment(ref _generation);
        }

        private bool IsCurrent(int generation)
        {
            return Volatile.Read(ref _generation) == generation;
        }

        private void Enumerate(IEnumerable<T> source, Action<T> processItem, int generation, SynchronizationContext context)
        {
            try
            {
                foreach (T item in source)
                {
                    if (!IsCurrent(generation))
                    {
                        return;
                    }
                    T current = item;
                    Dispatch(context, () =>
                    {
                        if (IsCurrent(generation))
                        {
                            processItem(current);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                log.ErrorException("Background enumeration failed", ex);
            }
            Dispatch(context, () =>
            {
                if (IsCurrent(generation) && WorkFinished != null)
                {
                    WorkFinished(this, EventArgs.Empty);
                }
            });
        }

        private static void Dispatch(SynchronizationContext context, Action action)
        {
            if (context != null)
            {
                context.Post(state => action(), null);
            }
            else
            {
                action();
            }
        }
    }
}
