/*
 * Base for import jobs that read entries from a connector connection and hand them to an importer.
 * A subclass calls ExecuteImport with an IImporter, whose ImportedDataContext becomes the
 * connector's ImportContext. The connector's entries are streamed lazily through
 * PrepareEntriesForImport, which applies the PrepareEntryForImport hook and marks entries that
 * fail the object type filter, and the importer consumes them. One ImportJobStatus is shared by
 * the importer event handlers and the streaming loop. Progress goes out through
 * JobExecutionProgressHelper, unforced for each entry and forced once at the end.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.QcProjects.ExecutionStorage.ImportExecutionStorage;
using Torritix.QuickConnect.Server.Calculators;
using Torritix.QuickConnect.Server.Extensions;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    using System.ComponentModel;

    using NLog;

    abstract class ImportJobBase : ExecutionBaseImpl, IJobExecutionProgress
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        
        private readonly ImportJobStatus status;
        private readonly IQcConnectorConnection connector;
        private readonly JobExecutionProgressHelper executionProgressHelper = new JobExecutionProgressHelper();
        protected readonly IImportExecutionStorage importStorage;

        public ImportJobBase(IQcConnectorConnection connector, IImportExecutionStorage importStorage)
        {
            this.connector = connector;
            this.importStorage = importStorage;
            this.status = new ImportJobStatus(importStorage.ConnectionId);
        }

        public event EventHandler<JobExecutionProgressEventArgs> ExecutionProgress;

        /// <summary>
        /// Hook called once for each entry before filtering, so the filter sees what it returns;
        /// the default passes the entry through unchanged.
        /// </summary>
        protected virtual SystemEntry PrepareEntryForImport(SystemEntry entry)
        {
            return entry;
        }

        protected void ExecuteImport(IImporter importer)
        {
            // Subscribed before the import starts and removed in finally, so the counters grow
            // only while this call runs and the importer keeps no handler pointing at this job
            // afterwards.
            importer.EntryImported += this.Importer_ImportedEntries;
            importer.EntryImportedWithInfo += this.Importer_ImportedEntriesWithInfo;
            try
            {
                IF_NOT_SHOULD_STOP(
                    () =>
                    {
                        ImportContext context = this.CreateImportContextForConnector(importer.ImportedDataContext);
                        // PrepareEntriesForImport is an iterator, so entries are pulled from the
                        // connector, prepared and filtered only while ImportEntries enumerates
                        // them.
                        var entries = this.PrepareEntriesForImport(this.connector.Import(context), importer.ImportedDataContext.ObjectTypeFilter);
                        importer.ImportEntries(entries);
                        // once its entries are read, the connector leaves in the context the cookie that the next
                        // delta import starts from
                        this.importStorage.SaveImportCookie(context.ImportCookie);
                    });

                IF_NOT_SHOULD_STOP(
                    () =>
                    {
                        this.status.Complete = true;
                    });
            }
            finally
            {
                importer.EntryImported -= this.Importer_ImportedEntries;
                importer.EntryImportedWithInfo -= this.Importer_ImportedEntriesWithInfo;
                // Set even after a failure or stop, and the final report passes forceSend true,
                // unlike the reports sent for each entry.
                status.ResultsAvailable = true;
                OnExecutionProgress(true);
            }
        }

        private void OnExecutionProgress(bool forceSend)
        {
            var handler = ExecutionProgress;
            if (handler != null)
            {
                executionProgressHelper.SendExecutionProgress(handler, this, status, forceSend);
            }
        }

        /// <summary>
        /// Event args of any other type are ignored, and counts from several events add up: 100 and
        /// then 50 leave ObjectsImported at 150.
        /// </summary>
        private void Importer_ImportedEntries(object sender, EventArgs args)
        {
            var importedCountEvent = args as ImportedEntriesEventArgs;
            if (importedCountEvent != null)
            {
                this.status.ObjectsImported += importedCountEvent.EntryCount;
            }
        }

        private void Importer_ImportedEntriesWithInfo(object sender, EventArgs args)
        {
            var importedCountEvent = args as ImportedEntriesEventArgs;
            if (importedCountEvent != null)
            {
                this.status.ObjectsImportedWithInfo += importedCountEvent.EntryCount;
            }
        }
        
        /// <summary>
        /// The body runs lazily, so the first shouldStop check happens when enumeration starts, not
        /// when the method is called. With no filter, neither a calculator nor an extension
        /// processor is created and every entry is yielded unflagged. Entries that fail the filter
        /// are still yielded, only marked.
        /// </summary>
        private IEnumerable<ImportEntry> PrepareEntriesForImport(IEnumerable<SystemEntry> entries, Filter filter)
        {
            if (this.shouldStop)
            {
                yield break;
            }

            QcExtensionCommandProcessor extensionProcessor = null;
            try
            {
                FilterCalculator filterCalculator = null;
                if (filter != null)
                {
                    extensionProcessor = new QcExtensionCommandProcessor();
                    filterCalculator = new FilterCalculator(filter, extensionProcessor, this.importStorage.UniqueIdAttributes, null, null);
                }

                InternalAsyncIterator<SystemEntry> typedEntries = new InternalAsyncIterator<SystemEntry>(entries);

                foreach (SystemEntry originalEntry in typedEntries)
                {
                    if (this.shouldStop)
                    {
                        break;
                    }

                    SystemEntry entry = this.PrepareEntryForImport(originalEntry);
                    bool isFilter = false;
                    if (filterCalculator != null)
                    {
                        isFilter = !filterCalculator.MeetFilter(entry);
                    }

                    var importEntry = new ImportEntry(entry, isFilter);
                    yield return importEntry;
                    // Runs only when the consumer asks for the next entry, so ObjectsFiltered and
                    // the progress report trail the importer by one entry and are skipped for an
                    // entry after which the consumer stops enumerating.
                    if (importEntry.IsFiltered)
                    {
                        this.status.ObjectsFiltered++;
                    }

                    this.OnExecutionProgress(false);
                }
            }
            finally
            {
                // Runs when the loop ends, when it breaks on shouldStop, or when the consumer
                // disposes the iterator early.
                if (extensionProcessor != null)
                {
                    extensionProcessor.Dispose();
                }
            }
        }
        
        /// <summary>
        /// The filter is not passed to the connector; it is applied afterwards in
        /// PrepareEntriesForImport. Each scope node's container is looked up on the connector by id
        /// and paired with that node's scope type.
        /// </summary>
        private ImportContext CreateImportContextForConnector(ConnectorSpace.ImportedDataContext importContext)
        {
            ImportContext context = new ImportContext();
            context.ObjectType = this.importStorage.ObjectType;
            context.AttributesToLoad.AddRange(importContext.ImportedAttributes);

            context.ImportCookie = importContext.ImportCookie;

            foreach (ScopeNode scopeNode in importContext.Scope)
            {
                ContainerEntry container = this.connector.LookupContainerById(scopeNode.Container.ContainerId);
                context.ScopeConfiguration.Add(new ScopeEntry(container, scopeNode.Type));
            }

            return context;
        }
    }
}
