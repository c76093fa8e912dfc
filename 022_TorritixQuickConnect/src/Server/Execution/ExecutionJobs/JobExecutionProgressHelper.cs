/*
 * Rate-limits progress events to one per 200 ms unless forceSend is set; lastSentTime starts at
 * construction, so a non-forced call within 200 ms of creating the helper is dropped.
 */
using System;

namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    internal class JobExecutionProgressHelper
    {
        private DateTime lastSentTime = DateTime.Now;

        private const double sendProgressMillisecondsThrottle = 200;

        public void SendExecutionProgress(EventHandler<JobExecutionProgressEventArgs> executionProgressHandler, object sender, JobStatus status, bool forceSend)
        {
            DateTime now = DateTime.Now;
            // Example: after a send at t, a call at t+150 ms is skipped and one at t+200 ms is
            // sent.
            if (forceSend || (now >= lastSentTime.AddMilliseconds(sendProgressMillisecondsThrottle)))
            {
                lastSentTime = now;
                executionProgressHandler(sender, new JobExecutionProgressEventArgs(now, status));
            }
        }
    }
}
