/*
 * Keeps one queued worker per connection id and feeds it long operations that create a request
 * applier and run its ApplyRequests. The public Apply methods look up or create the worker for the
 * id under the instance lock, then append a OneArgLongOperation carrying that id to the worker's
 * queue. When the worker runs that operation, the private overload builds the applier, subscribes
 * applier_StatusEvent to its StatusEvent and executes ApplyRequests with the worker's
 * LongOperation. applier_StatusEvent re-raises each status as ItemStatusChanged and, when the
 * status carries an item, also as StatusChanged. Close closes every worker currently held in the
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.Common.LongOperation;
using Torritix.QuickConnect.QcPasswordService.StatusManager;
using LogManager = NLog.LogManager;
using Logger=NLog.Logger;

namespace Torritix.QuickConnect.QcPasswordService.RequestAppliers
{
    /// <summary>
    /// Class for managing request appliers
    /// </summary>
    internal class RequestApplierManager
    {
        #region Fields

        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Maps a connection id to its worker. It is read and changed only inside lock(this), in
        /// GetWorker, RemoveUnusedWorkers and Close.
        /// </summary>
        private Dictionary<Guid, QueuedActionWorkerForDifferentOperation> workers =
            new Dictionary<Guid, QueuedActionWorkerForDifferentOperation>();

        #endregion Fields

        #region Events

        /// <summary>
        /// Raised for every applier status event, with the applier's event args passed on
        /// unchanged.
        /// </summary>
        public event TypedEventHandler<RequestApplier, ItemStatus<ApplyRequestStatus>> ItemStatusChanged;

        /// <summary>
        /// Raised only when the item status has a non-null Item, with new args that hold that Item
        /// and the original DateTime.
        /// </summary>
        public event TypedEventHandler<RequestApplier, ApplyRequestStatus> StatusChanged;

        #endregion Events

        #region Public API

        /// <summary>
        /// Create and start worker which can apply new operationsEntriesTree
        /// </summary>
        /// <param name="connectionId"></param>
        public void ApplyNewRequests(Guid connectionId)
        {
            log.Debug("{");
            try
            {
                var worker = GetWorker(connectionId);
                if (worker != null)
                {
                    // ApplyNewRequests here is a method group. The overload that takes a
                    // LongOperation and the Guid is the one that builds and runs the applier once
                    // the worker reaches this entry.
                    worker.AppendWorkQueue(
                        new OneArgLongOperation<Guid>(
                            ApplyNewRequests,
                            connectionId));
                }
            }
            finally { log.Debug("}"); }
        }

        /// <summary>
        /// Create and start worker which can apply failed operationsEntriesTree
        /// </summary>
        /// <param name="connectionId"></param>
        public void ApplyFailedRequests(Guid connectionId)
        {
            log.Debug("{");
            try
            {
                var worker = GetWorker(connectionId);
                if (worker != null)
                {
                    worker.AppendWorkQueue(
                        new OneArgLongOperation<Guid>(
                            ApplyFailedRequests,
                            connectionId));
                }
            }
            finally { log.Debug("}"); }
        }

        /// <summary>
        /// Stop all operations
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                // Workers are closed here but not removed from the dictionary, so a later
                // GetWorker call for the same id returns that same instance.
                foreach (var worker in workers.Values)
                {
                    worker.Close();
                }
            }
        }

        #endregion Public API

        #region Private Implementation

        private void applier_StatusEvent(RequestApplier sender, StatusEventArgs<ItemStatus<ApplyRequestStatus>> e)
        {
            // Copying the delegate to a local before the null check means a handler removed on
            // another thread between the check and the call cannot cause a NullReferenceException.
            TypedEventHandler<RequestApplier, ItemStatus<ApplyRequestStatus>> temp = ItemStatusChanged;
            if (temp != null)
            {
                temp(sender, e);
            }

            if (e.Status.Item != null)
            {
                TypedEventHandler<RequestApplier, ApplyRequestStatus> ste = StatusChanged;
                if (ste != null)
                {
                    ste(
                        sender, new StatusEventArgs<ApplyRequestStatus>(e.DateTime,e.Status.Item));
                }
            }
        }

        /// <summary>
        /// Closes and drops every inactive worker except the one for skipWorker. Iterating a
        /// ToArray snapshot lets entries be removed from the dictionary inside the loop.
        /// </summary>
        private void RemoveUnusedWorkers(Guid skipWorker)
        {
            lock (this)
            {
                foreach (KeyValuePair<Guid, QueuedActionWorkerForDifferentOperation> pair in workers.ToArray())
                {
                    if (pair.Key != skipWorker && !pair.Value.IsActive)
                    {
                        pair.Value.Close();
                        workers.Remove(pair.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the worker on the first request for an id. Lookup and insertion run under one
        /// lock, so two concurrent calls for the same id get the same worker, and the result is
        /// never null.
        /// </summary>
        private QueuedActionWorkerForDifferentOperation GetWorker(Guid connectionId)
        {
            log.Debug("{");
            try
            {
                lock (this)
                {
                    QueuedActionWorkerForDifferentOperation worker;
                    if (!workers.TryGetValue(connectionId, out worker))
                    {
                        worker = new QueuedActionWorkerForDifferentOperation();
                        workers.Add(connectionId, worker);
                    }

                    return worker;
                }
            }
            finally { log.Debug("}"); }
        }

        private void ApplyNewRequests(LongOperation lo, Guid connectionId)
        {
            RequestApplier applier = RequestApplierFactory.CreateRequestApplierForNewOperation(connectionId);
            // Subscribing before Execute means every status raised while ApplyRequests runs
            // reaches applier_StatusEvent.
            applier.StatusEvent += applier_StatusEvent;
            applier.AsLongOperation(applier.ApplyRequests).Execute(lo);
        }

        private void ApplyFailedRequests(LongOperation lo, Guid connectionId)
        {
            // Same steps as ApplyNewRequests, except that the applier comes from
            // CreateRequestApplierForFailedOperation.
            RequestApplier applier = RequestApplierFactory.CreateRequestApplierForFailedOperation(connectionId);
            applier.StatusEvent += applier_StatusEvent;
            applier.AsLongOperation(applier.ApplyRequests).Execute(lo);
        }

        #endregion Private Implementation
    }
}
