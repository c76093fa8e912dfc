/*
 * Tracks a version number per VersioningItemType, cached in memory and mirrored in a database
 * table, and notifies registered handlers when a version rises. Local changes reach OnItemChanged
 * through listeners built in RegisterItem; it bumps the version under an exclusive database lock
 * and saves it. The refreshing strategy's Refresh event runs the parameterless LoadItems, which
 * raises handlers for types whose stored version exceeds the cached one. Start, RefreshNow and
 * Close only forward to that strategy, and database errors are logged at debug level and
 * swallowed.
 */
namespace Torritix.QuickConnect.QcProjects.ConfigurationVersioning
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Torritix.QuickConnect.QcDbConnection;
    using Torritix.QuickConnect.QcProjects.ConfigurationVersioning.Tables;
    using Torritix.QuickConnect.QcProjects.Tables;
    using Torritix.QuickConnect.Common;
    using NLog;

    internal class VersioningManager : IVersioningManager, IVersioningItemRegistrator
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private IQcDbConnectionProvider connectionProvider;
        private IRefreshingStrategy refreshingStrategy = RefreshingStrategyFactory.CreateRefresher();
        private VersioningItemsTable table = new VersioningItemsTable();

        /// <summary>
        /// In-memory cache of the last known version per type; it is guarded by locking on itself
        /// and filled lazily by GetItem.
        /// </summary>
        private Dictionary<VersioningItemType, VersioningItem> items = new Dictionary<VersioningItemType, VersioningItem>();
        /// <summary>
        /// Holds one listener per type from RegisterItem; later registrations for the same type are
        /// ignored.
        /// </summary>
        private Dictionary<VersioningItemType, VersioningItemListener> itemHandlers = new Dictionary<VersioningItemType, VersioningItemListener>();
        private Dictionary<VersioningItemType, DelegateWeakEvent<VersioningManagerEventArgs>> handlers = new Dictionary<VersioningItemType, DelegateWeakEvent<VersioningManagerEventArgs>>();

        public VersioningManager(IQcDbConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;

            // The parameterless LoadItems overload is the one subscribed, so every refresh
            // re-reads the whole table.
            this.refreshingStrategy.Refresh += LoadItems;
        }

        public void RegisterItem(VersioningItemType itemType, IVersioningItem item)
        {
            lock (itemHandlers)
            {
                if (itemHandlers.ContainsKey(itemType))
                {
                    log.Debug("VersioningManager already has an item {0} registered", itemType);
                    return;
                }

                itemHandlers.Add(itemType, new VersioningItemListener(itemType, item, OnItemChanged));
            }
        }

        public void RegisterHandler(VersioningItemType itemType, EventHandler<VersioningManagerEventArgs> versionChangedHandler)
        {
            DelegateWeakEvent<VersioningManagerEventArgs> ev;
            lock (handlers)
            {
                // The event object for a type is created on first subscription; further handlers
                // for that type join the same event.
                if (!handlers.TryGetValue(itemType, out ev))
                {
                    ev = new DelegateWeakEvent<VersioningManagerEventArgs>();
                    handlers.Add(itemType, ev);
                }
                ev.Add(versionChangedHandler);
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

        /// <summary>
        /// Bumps the version of a locally changed type. Example: if the cache holds 3 and the table
        /// 5, the table item is taken and saved as 6; with the table at 2, the cached item becomes
        /// 4. Handlers are raised afterwards even when the database step failed.
        /// </summary>
        private void OnItemChanged(VersioningItemType itemType)
        {
            VersioningItem item = GetItem(itemType);

            // update within global lock
            try
            {
                using (var conn = connectionProvider.CreateDbConnection())
                {
                    // The named exclusive lock spans read, increment and save, so concurrent
                    // writers cannot both save the same next version.
                    using (var conn_lock = conn.SetLock("VersioningManager", DbLockMode.Exclusive))
                    {
                        var dbItems = LoadItems(conn);

                        VersioningItem dbItem;
                        if (dbItems != null && dbItems.TryGetValue(itemType, out dbItem) && dbItem.Version > item.Version)
                        {
                            item = dbItem;
                        }

                        item.Version++;

                        SaveItem(conn, item);
                    }
                }
            }
            catch (Exception ex)
            {
                log.DebugException("OnItemChanged(): can't update table", ex);
            }

            // save in cache
            SetItemVersion(itemType, item.Version);

            RaiseHandlers(item);
        }

        /// <summary>
        /// Compares a snapshot of the cache with the table and raises handlers for changed types.
        /// Example: cache A=2 and table A=3, B=1 gives changes A and B; a table A=2, or a type
        /// missing from the table, gives none.
        /// </summary>
        private void LoadItems()
        {
            Dictionary<VersioningItemType, VersioningItem> prev = null;
            Dictionary<VersioningItemType, VersioningItem> cur = null;
            List<VersioningItem> changes = new List<VersioningItem>();

            lock (items)
            {
                prev = new Dictionary<VersioningItemType, VersioningItem>(items);
            }

            try
            {
                using (var conn = connectionProvider.CreateDbConnection())
                {
                    cur = LoadItems(conn);
                }
            }
            catch (Exception ex)
            {
                log.DebugException("LoadItems(): can't load items from table", ex);
            }

            // cur stays null when the connection or the load failed, and then nothing is updated
            // or raised.
            if (cur != null)
            {
                foreach (var kv in cur)
                {
                    VersioningItem prevItem;
                    if (prev.TryGetValue(kv.Key, out prevItem))
                    {
                        if (prevItem.Version < kv.Value.Version)
                        {
                            changes.Add(kv.Value);
                        }
                    }
                    else
                    {
                        changes.Add(kv.Value);
                    }
                }

                // All cached versions are raised before any handler runs, so each handler sees the
                // cache already current for every changed type.
                foreach (var item in changes)
                {
                    SetItemVersion(item.ItemType, item.Version);
                }

                foreach (var item in changes)
                {
                    RaiseHandlers(item);
                }
            }
        }

        /// <summary>
        /// An exception from raising is logged and swallowed, so LoadItems still reaches the
        /// remaining changed types.
        /// </summary>
        private void RaiseHandlers(VersioningItem item)
        {
            try
            {
                DelegateWeakEvent<VersioningManagerEventArgs> ev;
                lock (handlers)
                {
                    handlers.TryGetValue(item.ItemType, out ev);
                }
                if (ev != null)
                {
                    ev.Raise(this, new VersioningManagerEventArgs(item.ItemType, item.Version));
                }
            }
            catch (Exception ex)
            {
                log.DebugException("RaiseHandlers() exception", ex);
            }
        }

        /// <summary>
        /// Only ever raises the cached version: a lower or equal value is ignored, and the entry is
        /// first created at 0 if it is absent.
        /// </summary>
        private VersioningItem SetItemVersion(VersioningItemType itemType, long version)
        {
            VersioningItem item;
            lock (items)
            {
                item = GetItem(itemType);
                if (version > item.Version)
                {
                    item.Version = version;
                }
                return item;
            }
        }

        /// <summary>
        /// Returns the cached item, inserting a version-0 one if it is absent; the nested lock
        /// taken from SetItemVersion is fine because C# locks are reentrant.
        /// </summary>
        private VersioningItem GetItem(VersioningItemType itemType)
        {
            VersioningItem item;
            lock (items)
            {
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
                var convert = TableConverters.GetTableRecordToVersioningItemConverter();
                // ToDictionary throws on two rows with the same item type, and that, like any read
                // error, yields null.
                var ret = conn.Select(table.TableName).Select(convert).ToDictionary(i => i.ItemType);
                return ret;
            }
            catch (Exception ex)
            {
                log.DebugException("Can not load versioning items", ex);
                return null;
            }
        }

        private void SaveItem(IQcDbConnection conn, VersioningItem item)
        {
            try
            {
                using (var tr = conn.BeginTransaction())
                {
                    var convert = TableConverters.GetVersioningItemToTableRecordConverter(table);
                    // Upserts keyed on the name column and commits in its own transaction;
                    // failures are logged and dropped, so callers cannot tell the save failed.
                    conn.UpdateOrInsertTableRecord(table.TableName, convert(item), table.Columns[VersioningItemsTable.NameColumn.Name]);
                    tr.Commit();
                }
            }
            catch (Exception ex)
            {
                log.DebugException("Can not save versioning items", ex);
            }
        }

    }
}
