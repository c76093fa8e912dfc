/*
 * Periodically cleans up stored data. A timer with a period read from registry settings runs a
 * fixed list of collector items, one after another. Each item is executed in its own try block, so
 * a failing item is only logged and the remaining items still run on that pass. Start starts the
 * timer, and Close closes it.
 */
#region using ...

using System;

using Managers = Torritix.QuickConnect.Server.Managers;

using Torritix.QuickConnect.Common.Tools;

using NLog;

using System.Collections.Generic;

#endregion

namespace Torritix.QuickConnect.Server.StorageCollector
{
    internal class DbStorageCollector
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private SimpleTimer timer;

        /// <summary>
        /// Read once, when the collector is constructed. A later change to the setting takes effect
        /// only for a new instance.
        /// </summary>
        private readonly TimeSpan actionPeriod = Managers.RegistrySettingsManager.ReadStorageCollectorPeriod();

        private readonly List<CollectorItem> items = new List<CollectorItem>(); 

        public DbStorageCollector()
        {
            log.Debug("Use StorageCollector period={0}(minutes)", actionPeriod.TotalMinutes);
            timer = new SimpleTimer(CollectItems, actionPeriod);
            // The items run in the order added on every pass. Not-finished run history is cleared
            // first, before the items that look up history entries.
            items.Add(new NotFinishedRunsStorageCollectorItem());
            items.Add(new ConnectorSpaceCollectorItem());
            items.Add(new MappingStorageCollectorItem());
            items.Add(new WorkflowExecutionStorageCollectorItem());
            items.Add(new MappingExecutionStorageCollectorItem());
        }

        public void Start()
        {
            timer.Start();
            timer.ForceExecuteAction();
        }

        public void Close()
        {
            timer.Close();
        }

        private void CollectItems()
        {
            log.Debug("{");
            try
            {
                foreach (var collectorItem in items)
                {
                    // Catching per item keeps one failure from skipping the rest of the pass. The
                    // exception is logged only at Debug level.
                    try
                    {
                        collectorItem.Execute();
                    }
                    catch (Exception ex)
                    {
                        log.DebugException("CollectItem() exception", ex);
                    } // catch (Exception ex)
                } // foreach (var collectorItem in items)
            } // try
            finally
            {
                log.Debug("}");
            }
        }
    } // class DbStorageCollector
} // namespace Torritix.QuickConnect.Server.StorageCollector
