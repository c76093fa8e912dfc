/*
 * Runs queued commands in order on one dedicated thread that the constructor starts. AddCommand
 * enqueues under a lock on the instance and sets changeEvent. Each time the worker wakes, it takes
 * the whole queue as one batch and runs it. Close and Dispose set exitEvent and join the thread.
 */
using System.Collections.Generic;
using System.Threading;
using System;

namespace Torritix.QuickConnect.Common
{
    public class QueuedAsyncCommandExecutor<T> : IDisposable
    {
        private Action<T> commandExecutor;
        private readonly Queue<T> commands = new Queue<T>();
        private Thread thread;
        private ManualResetEvent exitEvent;
        private AutoResetEvent changeEvent;

        public QueuedAsyncCommandExecutor(Action<T> commandExecutor)
        {
            this.commandExecutor = commandExecutor;

            changeEvent = new AutoResetEvent(false);
            exitEvent = new ManualResetEvent(false);

            thread = new Thread(MakeAction);
            thread.Start();
        }

        public void Close()
        {
            exitEvent.Set();
            thread.Join();
        }

        public void AddCommand(T command)
        {
            lock (this)
            {
                commands.Enqueue(command);
            }

            changeEvent.Set();
        }

        private void MakeAction()
        {
            // exitEvent is at index 0, so once Close is called, commands still waiting in the
            // queue are not started.
            while (WaitHandle.WaitAny(new WaitHandle[] {exitEvent, changeEvent}) != 0)
            {
                foreach (var command in GetCommandsCopy())
                {
                    try
                    {
                        commandExecutor(command);
                    }
                    catch (Exception)
                    {
                        // An exception from the executor ends the worker thread. Commands added
                        // afterwards are queued but never run.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Copying and clearing under the same lock used by AddCommand means a command added while
        /// a batch runs goes to the next batch. The AutoResetEvent then wakes the loop again for
        /// it.
        /// </summary>
        private List<T> GetCommandsCopy()
        {
            var result = new List<T>();
            lock (this)
            {
                result.AddRange(commands);
                commands.Clear();
            }
            return result;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Close();
        }

        #endregion
    }
}
