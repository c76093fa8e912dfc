/*
 * Copies one import storage into another as a job and reports the result through the
 * ExecutionProgress event. The status object is created once per job, keyed by the source
 * connection id, and its counts and completion flag are filled in step by step after the copy. The
 * finally block raises a progress event whether or not an exception occurred.
 */
namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    using System;

    using Torritix.QuickConnect.ExecutionStorage;
    using Torritix.QuickConnect.Server.Execution.ExecutionBase;

    using NLog;

    using ServiceModel.Internal;

    internal partial class ImportFromImportExecutionStorageJob : ExecutionBaseImpl, IJobExecutionProgress
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly ImportJobStatus status;

        private readonly IImportExecutionStorage sourceStorage;
        private readonly IImportExecutionStorage targetStorage;
        private readonly bool copyReferences;

        public ImportFromImportExecutionStorageJob(IImportExecutionStorage sourceStorage, IImportExecutionStorage targetStorage, bool copyReferences)
        {
            this.sourceStorage = sourceStorage;
            this.targetStorage = targetStorage;
            this.copyReferences = copyReferences;
            this.status = new ImportJobStatus(sourceStorage.ConnectionId);
        }

        public event EventHandler<JobExecutionProgressEventArgs> ExecutionProgress;

        /// <summary>
        /// Copies the objects of the source storage into the target storage, then reports the
        /// imported and filtered counts; the progress is sent even when the copy fails.
        /// </summary>
        public override void Execute()
        {
            try
            {
                IF_NOT_SHOULD_STOP(() => this.targetStorage.CopyFromStorage(this.sourceStorage, this.copyReferences));
                IF_NOT_SHOULD_STOP(this.IncreaseProcessedObject);
                IF_NOT_SHOULD_STOP(this.IncreaseFiltered);
                IF_NOT_SHOULD_STOP(this.MarkComplete);
            }
            finally
            {
                // If the copy throws, a listener receives ResultsAvailable true with Complete
                // still false, and the counts keep whatever values they held.
                this.status.ResultsAvailable = true;
                this.OnExecutionProgress();
            }
        }

        private void OnExecutionProgress()
        {
            // Copying the delegate to a local keeps a handler that unsubscribes between the null
            // check and the call from causing a NullReferenceException.
            EventHandler<JobExecutionProgressEventArgs> localCopy = this.ExecutionProgress;
            if (localCopy != null)
            {
                var args = new JobExecutionProgressEventArgs(DateTime.Now, this.status);
                localCopy(this, args);
            }
        }

        private void IncreaseProcessedObject()
        {
            // Assigns the storage's total count instead of adding to the previous value.
            this.status.ObjectsImported = this.targetStorage.GetImportedObjectsCount();
        }

        private void IncreaseFiltered()
        {
            this.status.ObjectsFiltered = this.targetStorage.GetImportedFilteredObjectsCount();
        }

        private void MarkComplete()
        {
            this.status.Complete = true;
        }
    }
}
