/*
 * Turns any sequence into one that is read ahead on a second thread through a fixed ring of slots.
 * The producer waits on the semaphore for a free slot, writes the item and signals waitEntry. The
 * consumer takes a filled slot, empties it and releases the semaphore, so the producer can run at
 * most BufferSize items ahead. Either side ends the enumeration through the shared context. The
 * consumer stops on stopEvent or when the producer reports it is finished, then waits for that
 * thread, rethrows any error it recorded, and disposes the handles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using NLog;

namespace Torritix.QuickConnect.Common
{
    /// <summary>
    /// Wraps a sequence so a background thread reads it into a ring buffer while the caller
    /// consumes it. Null items are skipped, because a null slot means "not yet filled" to the
    /// reader.
    /// </summary>
    public class InternalAsyncIterator<T> : IEnumerable<T> where T : class
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// State for one enumeration, shared between the producer thread and the consuming
        /// iterator. The semaphore counts free slots. waitEntry signals that a slot was written.
        /// waitFillBufferThread is set once the producer has exited. stopEvent and shouldStop ask
        /// both sides to stop.
        /// </summary>
        private class IterationContext : IDisposable
        {
            public int bufferSize;

            public Exception error;
            public T[] buffer;
            public Semaphore semaphore;
            /// <summary>
            /// Marked volatile so the producer loop sees a stop requested from the consumer thread
            /// without taking a lock.
            /// </summary>
            public volatile bool shouldStop;
            public AutoResetEvent waitEntry = new AutoResetEvent(false);
            public ManualResetEvent waitFillBufferThread = new ManualResetEvent(false);
            public ManualResetEvent stopEvent = new ManualResetEvent(false);

            public IterationContext(int bufferSize)
            {
                this.bufferSize = bufferSize;
                buffer = new T[bufferSize];
                // The initial count equals the slot count, so the producer can fill every slot
                // before it blocks. A size of 0 makes the Semaphore constructor throw, and a
                // negative size makes the array allocation throw first.
                semaphore = new Semaphore(bufferSize, bufferSize);
            }
            public void Stop()
            {
                shouldStop = true;
                if(stopEvent != null)
                {
                    stopEvent.Set();
                }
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

        private bool useThreadPool;

        private readonly IEnumerable<T> collection;

        /// <summary>
        /// Read only when an enumeration begins. Changing it later affects only enumerations that
        /// start after the change.
        /// </summary>
        private int bufferSize = 2000;

        public InternalAsyncIterator(IEnumerable<T> collection)
        {
            this.collection = collection;
        }

        private void FillBuffer(object iterationContext)
        {
            var context = (IterationContext) iterationContext;
            var enumerator = collection.GetEnumerator();
            try
            {

                int writeEntryIndex = 0;
                // stopEvent comes first because WaitAny returns the lowest signalled index, so a
                // stop request wins even while free slots remain.
                WaitHandle[] handles = new WaitHandle[] { context.stopEvent, context.semaphore};
                while (!context.shouldStop && enumerator.MoveNext())
                {
                    if (enumerator.Current == null)
                    {
                        continue;
                    }
                    // With bufferSize 3, items go into slots 0, 1 and 2 and the count drops to 0.
                    // The fourth item waits here until the consumer empties slot 0, and then it
                    // goes into slot 0.
                    int waitResult = WaitHandle.WaitAny(handles);
                    // semaphore got signal and we don't need to stop, we should fill buffer
                    if (waitResult != 0)
                    {
                        // The slot is written before waitEntry is set, so a consumer woken by the
                        // signal finds the item already in place.
                        context.buffer[writeEntryIndex++] = enumerator.Current;

                        if (writeEntryIndex >= context.bufferSize)
                        {
                            writeEntryIndex = 0;
                        }
                        context.waitEntry.Set();
                    }
                }
            }
            catch (Exception ex)
            {
                log.DebugException("InternalAsyncIterator iteration failed!", ex);
                // The error is stored before Stop so that the consumer, which waits for this
                // thread to end, always finds it and rethrows it.
                context.error = ex;
                context.Stop();
            }
            finally
            {
                try
                {
                    enumerator.Dispose();
                }
                catch (Exception ex)
                {
                    log.WarnException("Failed to Dispose enumerator!", ex);
                }

                // Set in finally so the consumer's final WaitOne returns whether the producer
                // ended normally, by request or by failure.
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
        /// This is an iterator method: no thread starts until the first MoveNext, and each
        /// enumeration gets its own context and its own producer. A null collection yields nothing.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            IterationContext iterationContext = null;
            if (collection != null)
            {
                iterationContext = new IterationContext(bufferSize);
                try
                {
                    if (UseThreadPool == true)
                    {
                        ThreadPool.QueueUserWorkItem(FillBuffer, iterationContext);
                    }
                    else
                    { 
                        Thread tr = new Thread(FillBuffer);
                        tr.Start(iterationContext);
                    }

                    try
                    {
                        int readEntryIndex = 0;
                        // Index 0 means stop, 1 means a slot was written, and 2 means the producer
                        // has exited.
                        WaitHandle[] handles = new WaitHandle[] { iterationContext.stopEvent, iterationContext.waitEntry, iterationContext.waitFillBufferThread };
                        while (!iterationContext.shouldStop)
                        {
                            // Slots are read in the same order the producer writes them, so a null
                            // slot here means the next item has not arrived yet.
                            T entry = iterationContext.buffer[readEntryIndex];
                            if (entry == null)
                            {
                                // entry not ready, wait for a signal
                                int waitResult = WaitHandle.WaitAny(handles);
                                // stop event was triggered, exit iteration
                                if (waitResult == 0) 
                                    break;
                                // finish thread event was triggered, exit 
                                if (waitResult == 2)
                                    break;

                                // wait handle[1] was triggered. Continue reading from buffer queue.
                                continue;
                            }

                            // The slot is cleared before Release so the producer never sees a slot
                            // counted as free while it still holds an item.
                            iterationContext.buffer[readEntryIndex++] = null;
                            iterationContext.semaphore.Release();
                            yield return entry;

                            if (readEntryIndex >= iterationContext.bufferSize)
                            {
                                readEntryIndex = 0;
                            }
                        }
                    }
                    finally
                    {
                        // Runs both on normal completion and when the caller abandons the loop
                        // early. Stop wakes a producer blocked on the semaphore, and WaitOne keeps
                        // Dispose from closing handles the producer may still be using.
                        iterationContext.Stop();
                        iterationContext.waitFillBufferThread.WaitOne();
                    }

                    if (iterationContext.error != null)
                    {
                        // Rethrows on the consumer's thread the exception that the producer caught
                        // on its own thread.
                        throw iterationContext.error;
                    }
                }
                finally
                {
                    iterationContext.Dispose();
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
