/*
 * Runs a list of LongOperation items at the same time. Every item except the last gets its own
 * Thread, and the last item runs on the calling thread. Execute returns only after all started
 * threads have been joined. Failures inside items are logged and stored in a shared error field.
 * With stopOnError set, a failure also calls Stop, and Execute rethrows the stored exception after
 * the join.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using NLog;

namespace JalneBex.Common.LongOperation
{
    public class ParallelLongOperation: LongOperation
    {
        private readonly List<LongOperation> itemsExecute = new List<LongOperation>();
        private readonly List<Thread> threads = new List<Thread>();

        public ParallelLongOperation(): this(new LongOperation[0])
        {
        }

        public ParallelLongOperation(IEnumerable<LongOperation> items) : this(items, false)    
        {
        }

        public ParallelLongOperation(IEnumerable<LongOperation> items, bool stopOnError)
        {
            this.stopOnError = stopOnError;
            itemsExecute.AddRange(items);
        }
        
        public List<LongOperation> ItemsToExecute
        {
            get { return itemsExecute; }
        }

        public void AddItem(LongOperation item)
        {
            itemsExecute.Add(item);
        }

        private Exception error;
        private bool stopOnError;

        public override void Execute()
        {
            // The item to launch lags one step behind the loop, so a thread is started for an item
            // only once a later item exists. For items A, B and C, threads run A and B, and C is
            // left for the calling thread.
            LongOperation threadOperation = null;
            foreach (var longOperation in itemsExecute)
            {
                if(ShouldStop) break;

                if(threadOperation != null)
                {
                    try
                    {
                        Thread thread = new Thread(ExecuteItem);
                        threads.Add(thread);
                        thread.Start(threadOperation);
                    }
                    catch(Exception)
                    {
                        // Stops before rethrowing a thread-start failure. Threads already started
                        // are not joined on this path.
                        Stop();
                        throw;
                    }
                }
                threadOperation = longOperation;              
            }
            if(threadOperation != null)
            {
                if(!ShouldStop) ExecuteItem(threadOperation);                
            }

            foreach (Thread thread in threads)
            {
                thread.Join();
            }

            // Without stopOnError, item failures are only logged and Execute returns normally.
            // When several items fail, the exception thrown is whichever one was stored last.
            if (error != null && stopOnError)
                throw error;
        }

        private void ExecuteItem(object item)
        {
            try
            {
                ((LongOperation)item).Execute();
            }
            catch(Exception ex)
            {
                log.ErrorException(string.Empty, ex);
                error = ex;

                if (stopOnError)
                    Stop();
            }
        }

        private readonly static Logger log = LogManager.GetCurrentClassLogger();
    }
}
