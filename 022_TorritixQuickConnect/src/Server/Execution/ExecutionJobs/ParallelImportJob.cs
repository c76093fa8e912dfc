/*
 * Runs two import jobs at the same time and re-raises their progress events as its own. A job that
 * reports progress is subscribed just before it executes and unsubscribed once it has ended.
 * Events raised by the first job arrive on that job's worker thread.
 */
#region using ...

using System;

using ConfigManagers = Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using static Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using Torritix.QuickConnect.ServiceModel.Internal;

using NLog;

using Managers = Torritix.QuickConnect.Server.Managers;

#endregion

namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    class ParallelImportJob : ParallelExecutor<IExecutionBase>, IJobExecutionProgress
    {
        public ParallelImportJob(IExecutionBase firstImportJob, IExecutionBase secondImportJob)
            : base(new[] {firstImportJob, secondImportJob})
        {
        }

        public event EventHandler<JobExecutionProgressEventArgs> ExecutionProgress;

        protected override void OnPreExecute(IExecutionBase item)
        {
            IJobExecutionProgress progress = item as IJobExecutionProgress;
            if (progress != null)
            {
                // The handler is attached before Execute, so every progress report from the job is
                // forwarded with this object as the sender.
                progress.ExecutionProgress += InnerJob_ExecutionProgress;
            }
            base.OnPreExecute(item);
        }

        protected override void OnPostExecute(IExecutionBase item)
        {
            IJobExecutionProgress progress = item as IJobExecutionProgress;
            if (progress != null)
            {
                // The base class calls OnPostExecute in a finally block, so the handler is
                // detached even when the job throws.
                progress.ExecutionProgress -= InnerJob_ExecutionProgress;
            }
            base.OnPostExecute(item);
        }

        private void InnerJob_ExecutionProgress(object sender, JobExecutionProgressEventArgs eventArgs)
        {
            // Copying the delegate first means an unsubscribe that happens between the null check
            // and the call cannot leave a null to invoke.
            var executionProgress = ExecutionProgress;
            if (executionProgress != null)
            {
                executionProgress(this, eventArgs);
            }
        }
    }
}
