/*
 * Carries one progress report from a job to its listeners: the time it was raised and the job
 * status at hand. Both values are fixed at construction and exposed read-only.
 */
namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    using System;

    using ServiceModel.Internal;

    internal class JobExecutionProgressEventArgs : EventArgs
    {
        private readonly JobStatus status;
        private readonly DateTime dateTime;
        public JobExecutionProgressEventArgs(DateTime dateTime, JobStatus status)
            : base()
        {
            this.dateTime = dateTime;
            this.status = status;
        }

        public DateTime DateTime
        {
            get { return this.dateTime; }
        }

        public JobStatus Status
        {
            get { return this.status; }
        }
    }
}
