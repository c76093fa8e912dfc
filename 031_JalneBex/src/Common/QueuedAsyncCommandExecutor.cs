/*
 * Runs queued commands one by one on a dedicated background thread. AddCommand enqueues under a
 * lock on this object and signals an auto-reset event. The thread wakes, drains the whole queue
 * into a list and runs each command. Close signals the exit event and waits for the thread to
 * finish.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace JalneBex.Common
{
    public class QueuedAsyncCommandExecutor<T> : IDisposable
    {
        private Action<T> commandExecutor;
        private Thread thread;
        private ManualResetEvent exitEvent;
        private AutoResetEvent changeEvent;
        private Queue<T> commands = new Queue<T>();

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
            // WaitAny returns the lowest signalled index, so exit (index 0) wins when both events
            // are set, and commands still queued then are not run.
            while (WaitHandle.WaitAny(new WaitHandle[] { exitEvent, changeEvent }) != 0)
            {
                foreach (T command in GetCommandsCopy())
                {
                    try
                    {
                        commandExecutor(command);
                    }
                    catch (Exception)
                    {
                        // An exception from any command ends the worker thread, and commands added
                        // later stay queued.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the queue contents under the lock, so commands run outside it and AddCommand never
        /// waits on a running command.
        /// </summary>
        private List<T> GetCommandsCopy()
        {
            List<T> copy = new List<T>();
            lock (this)
            {
                copy.AddRange(commands);
                commands.Clear();
            }
            return copy;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
