/*
 * Keeps a version counter for each configuration item type and keeps the in-memory copy in step
 * with a shared database table. When a registered item reports a change, OnItemChanged locks the
 * table exclusively. It increments the larger of the cached and stored versions, saves it, and
 * notifies that type's handlers. The refresh strategy's Refresh event drives the parameterless
 * LoadItems. That method reads the table, raises every cached version that fell behind, and then
 * notifies handlers for each changed type. Start, RefreshNow and Close only forward to the
 * strategy.
 */
using JalneBex.QcDbConnection;
using JalneBex.QcProjects.ConfigurationVersioning.Tables;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalneBex.QcProjects.ConfigurationVersioning
{
    internal class VersioningManager : IVersioningManager, IVersioningItemRegistrator
    {
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Its Refresh event is wired to LoadItems in the constructor.
        /// </summary>
        private IRefreshingStrategy refreshingStrategy = RefreshingStrategyFactory.CreateRefresher();
        private VersioningItemsTable table = new VersioningItemsTable();

        /// <summary>
        /// Cached version per type, guarded by lock(items); GetItem creates entries at version 0 on
        /// first use, and nothing here removes them.
        /// </summary>
        Dictionary<VersioningItemType, VersioningItem> items = new Dictionary<VersioningItemType, VersioningItem>();
        Dictionary<VersioningItemType, VersioningItemListener> itemHandlers = new Dictionary<VersioningItemType, VersioningItemListener>();
        /// <summary>
        /// Per-type subscriber lists, filled by RegisterHandler and raised by RaiseHandlers.
        /// </summary>
        Dictionary<VersioningItemType, DelegateWeakEvent<VersioningManagerEventArgs>> handlers = new Dictionary<VersioningItemType, DelegateWeakEvent<VersioningManagerEventArgs>>();

        public VersioningManager()
        {
            refreshingStrategy.Refresh += LoadItems;
        }

        public void RegisterItem(VersioningItemType itemType, IVersioningItem item)
        {
            lock (itemHandlers)
            {
                // A second registration for the same type is only logged, so the later item gets
                // no listener.
                if (itemHandlers.ContainsKey(itemType))
                {
                    log.Debug("VersioningManager already has an item {0} registered", itemType);
                }
                else
                {
                    itemHandlers.Add(itemType, new VersioningItemListener(itemType, item, OnItemChanged));
                }
            }
        }

        public void RegisterHandler(VersioningItemType itemType, EventHandler<VersioningManagerEventArgs> versionChangedHandler)
        {
            lock (handlers)
            {
                DelegateWeakEvent<VersioningManagerEventArgs> h;
                // The list for a type is created on its first handler; the lock makes the check
                // and the add a single step.
                if (!handlers.TryGetValue(itemType, out h))
                {
                    h = new DelegateWeakEvent<VersioningManagerEventArgs>();
                    handlers.Add(itemType, h);
                }
                h.Add(versionChangedHandler);
            }
        }

        public void Start()
        {
            refreshingStrategy.Start();
        }

        public void RefreshNow()
        {
            refreshingStrategy.RefreshNow();
        }

        public void Close()
        {
            refreshingStrategy.Close();
        }

        private void OnItemChanged(VersioningItemType itemType)
        {
            // The cached item is fetched, and created if absent, before the database step, so the
            // code below still has an object when the database fails.
            var item = GetItem(itemType);

            try
            {
                // The exclusive named lock makes the read, increment and write one step for every
                // connection taking the same lock, so two changes can't both build on the same
                // stored version.
                using (var conn = DbManagers.DbConnectionProvidersManager.ConfigurationDbConnectionProvider.CreateDbConnection())
                using (conn.SetLock(@"VersioningManager", DbLockMode.Exclusive))
                {
                    var dbItems = LoadItems(conn);
                    if (dbItems != null)
                    {
                        VersioningItem dbItem;
                        if (dbItems.TryGetValue(itemType, out dbItem))
                        {
                            // Adopts the stored item when it is ahead: cached 3 and stored 5 saves
                            // 6; cached 3 and stored 2 saves 4.
                            if (dbItem.Version > item.Version)
                                item = dbItem;
                        }
                    }

                    item.Version = item.Version + 1;
                    SaveItem(conn, item);
                }
            }
            catch (Exception e)
            {
                // Failures are only logged; handlers below are still raised, with the version
                // unchanged if the connection or lock failed.
                log.DebugException("OnItemChanged(): can't update table", e);
            }

            // Needed when item was replaced by the stored copy, because only the cached object is
            // read elsewhere.
            SetItemVersion(itemType, item.Version);
            RaiseHandlers(item);
        }

        private void LoadItems()
        {
            Dictionary<VersioningItemType, VersioningItem> oldItems = null;
            Dictionary<VersioningItemType, VersioningItem> newItems = null;
            List<VersioningItem> itemsWithChanges = new List<VersioningItem>();

            lock (items)
            {
                // Takes a snapshot so the database read below runs without holding the items lock.
                oldItems = new Dictionary<VersioningItemType, VersioningItem>(items);
            }

            try
            {
                using (var conn = DbManagers.DbConnectionProvidersManager.ConfigurationDbConnectionProvider.CreateDbConnection())
                {
                    newItems = LoadItems(conn);
                }
            }
            catch (Exception e)
            {
                log.DebugException("LoadItems(): can't load items from table", e);
            }

            // If the load failed, nothing is updated or raised.
            if (newItems != null)
            {
                foreach (var pair in newItems)
                {
                    VersioningItem oldItem;
                    if (oldItems.TryGetValue(pair.Key, out oldItem))
                    {
                        // A type counts as changed when it is new or when the stored version is
                        // higher: cached 4 and stored 6 changes, while stored 4 does not.
                        if (oldItem.Version < pair.Value.Version)
                            itemsWithChanges.Add(pair.Value);
                    }
                    else
                    {
                        itemsWithChanges.Add(pair.Value);
                    }
                }

                // All cached versions are updated before the first handler runs.
                foreach (var item in itemsWithChanges)
                {
                    SetItemVersion(item.ItemType, item.Version);
                }

                foreach (var item in itemsWithChanges)
                {
                    RaiseHandlers(item);
                }
            }
        }

        private void RaiseHandlers(VersioningItem item)
        {
            try
            {
                DelegateWeakEvent<VersioningManagerEventArgs> handler;
                // The lock covers only the lookup; the event is raised outside it, so subscribers
                // don't block registration on other threads.
                lock (handlers)
                {
                    handlers.TryGetValue(item.ItemType, out handler);
                }
                if (handler != null)
                    handler.Raise(this, new VersioningManagerEventArgs(item.ItemType, item.Version));
            }
            catch (Exception e)
            {
                // Swallowing here lets LoadItems continue to notify the remaining changed types.
                log.DebugException("RaiseHandlers() exception", e);
            }
        }

        private VersioningItem SetItemVersion(VersioningItemType itemType, long version)
        {
            lock (items)
            {
                VersioningItem item = GetItem(itemType);
                // Versions only ever rise: cached 6 with a version of 5 stays 6. Calling GetItem
                // inside the lock works because Monitor locks are reentrant.
                if (version > item.Version) item.Version = version;
                return item;
            }
        }

        private VersioningItem GetItem(VersioningItemType itemType)
        {
            lock (items)
            {
                VersioningItem item;
                if (!items.TryGetValue(itemType, out item))
                {
                    item = new VersioningItem(itemType, 0);
                    items.Add(itemType, item);
                }
                return item;
            }
        }

        private Dictionary<VersioningItemType, VersioningItem> LoadItems(IQcDbConnection conn)
        {
            try
            {
                var converter = TableConverters.GetTableRecordToVersioningItemConverter();
                // Any failure returns null, including ToDictionary throwing on a duplicate
                // ItemType, and callers treat null as no data.
                var newItems = conn.Select(table.TableName).Select(converter).ToDictionary(i => i.ItemType);
                return newItems;
            }
            catch (Exception e)
            {
                log.DebugException("Can not load versioning items", e);
                return null;
            }
        }

        private void SaveItem(IQcDbConnection conn, VersioningItem item)
        {
            try
            {
                using (var tr = conn.BeginTransaction())
                {
                    var converter = TableConverters.GetVersioningItemToTableRecordConverter(table);
                    // Upserts keyed on the Name column in its own transaction; a failure is only
                    // logged, so the new version stays unsaved while callers still raise it.
                    conn.UpdateOrInsertTableRecord(table.TableName, converter(item), table.Columns[VersioningItemsTable.NameColumn.Name]);
                    tr.Commit();
                }
            }
            catch (Exception e)
            {
                log.DebugException("Can not save versioning items", e);
            }
        }
    }
}
