/*
 * Enumerates a sequence on a background producer thread that fills a fixed-size circular buffer,
 * while the caller's iterator drains it. A semaphore counts the free slots, and a null slot marks
 * empty space, which is why T must be a reference type and why null source items are dropped.
 * Events carry signals between the two sides: a new item, a stop request, and the producer's exit.
 * When the iteration ends, by completion, early disposal or a producer exception, the consumer
 * stops the producer, waits for it and rethrows any captured error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace JalneBex.Common
{
    public class InternalAsyncIterator<T> : IEnumerable<T> where T:class
    {
        static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        readonly IEnumerable<T> collection;
        /// <summary>
        /// This value is read each time enumeration begins, so changing it affects only later
        /// enumerations.
        /// </summary>
        int bufferSize = 2000;
        bool useThreadPool = false;
        public InternalAsyncIterator(IEnumerable<T> collection)
        {
            this.collection = collection;
        }

        /// <summary>
        /// Shared state for one enumeration, used by exactly one producer and one consumer.
        /// </summary>
        class IterationContext : IDisposable
        {
            public int bufferSize;
            public T[] buffer;

            public Semaphore semaphore;
            public Exception error = null;

            public AutoResetEvent waitEntry = new AutoResetEvent(false);
            /// <summary>
            /// This event is set once the producer leaves FillBuffer, whether it finished or
            /// failed.
            /// </summary>
            public ManualResetEvent waitFillBufferThread = new ManualResetEvent(false);

            public volatile bool shouldStop = false;
            public ManualResetEvent stopEvent = new ManualResetEvent(false);

            public IterationContext(int bufferSize)
            {
                this.bufferSize = bufferSize;
                buffer = new T[bufferSize];
                // The semaphore starts with every slot free, so the producer can run up to
                // bufferSize items ahead of the consumer before it blocks.
                semaphore = new Semaphore(bufferSize, bufferSize);
            }

            /// <summary>
            /// The flag ends both loops. The event wakes whichever side is blocked in WaitAny.
            /// </summary>
            public void Stop()
            {
                shouldStop = true;
                if (stopEvent != null) stopEvent.Set();
            }

            public void Dispose()
            {
                buffer = null;
                waitEntry.Close();
                waitFillBufferThread.Close();
                semaphore.Close();
                stopEvent.Close();
            }
        }

        void FillBuffer(object iterationContext)
        {
            IterationContext context = (IterationContext)iterationContext;

            //get new enumerator
            IEnumerator<T> enumerator = collection.GetEnumerator();
            try
            {
                int index = 0;
                // Index 0 is the stop event. A result of 0 therefore skips the write, and the loop
                // then exits on shouldStop.
                WaitHandle[] waitReleaseAndStopHandles = new WaitHandle[]  { context.stopEvent,  context.semaphore };
                while (!context.shouldStop)
                {
                    if (!enumerator.MoveNext())
                    {
                        break;
                    }
                    // Null items are skipped because a null slot means a free position to the
                    // consumer.
                    if (enumerator.Current == null)
                    {
                        continue;
                    }
                    if (WaitHandle.WaitAny(waitReleaseAndStopHandles) != 0)
                    {
                        context.buffer[index++] = enumerator.Current;
                        // With bufferSize 3, items go to slots 0, 1 and 2, then back to 0 once the
                        // consumer has freed it.
                        if(index >= context.bufferSize)index = 0;
                        context.waitEntry.Set();
                    }
                }
            }
            catch (Exception e)
            {
                log.DebugException("InternalAsyncIterator iteration failed!", e);
                // The error is kept so the consumer can rethrow it. Stop wakes the consumer if it
                // is waiting.
                context.error = e;
                context.Stop();
            }
            finally
            {
                try
                {
                    enumerator.Dispose();
                }
                catch (Exception e)
                {
                    log.WarnException("Failed to Dispose enumerator!", e);
                }
                // Setting this in finally ensures that the consumer's final wait always returns.
                context.waitFillBufferThread.Set();
            }
        }

        public int BufferSize
        {
            get { return bufferSize; }
            set { bufferSize = value; }
        }

        public bool UseThreadPool
        {
            get { return useThreadPool; }
            set { useThreadPool = value; }
        }

        /// <summary>
        /// Because this method is an iterator, no thread starts until the first MoveNext. A null
        /// collection yields nothing.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {

            if (collection != null)
            {
                // bufferSize must be at least one, since the Semaphore constructor rejects a
                // maximum count below one.
                IterationContext context = new IterationContext(this.bufferSize);
                try
                {
                    if (UseThreadPool)
                    {
                        ThreadPool.QueueUserWorkItem(FillBuffer, context);
                    }
                    else
                    {
                        Thread t = new Thread(FillBuffer);
                        t.Start(context);
                    }
                    try
                    {
                        int bufferIndex = 0;

                        WaitHandle[] waitEntryOrFillBufferThreadWakeUpHandles = new WaitHandle[] { context.stopEvent, context.waitEntry, context.waitFillBufferThread };

                        while (!context.shouldStop)
                        {
                            T entry = context.buffer[bufferIndex];
                            if (entry != null)
                            {
                                // The slot is cleared before Release so the producer never
                                // overwrites an item that is still unread.
                                context.buffer[bufferIndex++] = null;
                                context.semaphore.Release();

                                yield return entry;                            
                            }
                            else
                            {
                                // Index 1 means a new item has arrived. Index 0 (stop) or 2
                                // (producer exited) ends the loop. When several handles are
                                // signalled, WaitAny reports the lowest index.
                                if (WaitHandle.WaitAny(waitEntryOrFillBufferThreadWakeUpHandles) == 1)//waitEntry
                                {
                                    continue;
                                }
                                else
                                {
                                    break;//stopEvent or waitFillBufferThread
                                }
                            }
                            if (bufferIndex >= context.bufferSize)
                            {
                                bufferIndex = 0;
                            }
                        }
                    }
                    finally
                    {
                        // This also runs when the caller abandons the foreach early. Stop releases
                        // a producer blocked on the semaphore, and the wait keeps the handles open
                        // until the producer has left.
                        context.Stop();
                        context.waitFillBufferThread.WaitOne();
                    }

                    // A producer failure surfaces to the caller only after the producer thread has
                    // ended.
                    if (context.error != null) throw context.error;
                }
                finally
                {
                    context.Dispose();
                }
            }
        }            

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
}
}
