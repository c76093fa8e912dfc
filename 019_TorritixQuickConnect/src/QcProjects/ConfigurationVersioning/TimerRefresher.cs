/*
 * Refresh strategy that raises Refresh periodically from a SimpleTimer. The period is read from
 * registry settings once, when the object is created. Start, Stop, Close and RefreshNow simply
 * pass through to the timer, and each is wrapped in "{" and "}" debug log lines that mark entry
 * and exit even when an exception is thrown. RefreshNow goes through the timer's forced execution
 * instead of raising the event directly.
 */
using System;
using NLog;
using Torritix.QuickConnect.Common.Tools;

namespace Torritix.QuickConnect.QcProjects.ConfigurationVersioning
{
    internal class TimerRefresher : IRefreshingStrategy
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Field initializers run before the constructor body, so the log line and the timer below
        /// see this value.
        /// </summary>
        private readonly TimeSpan refreshTimeSpan = RegistrySettingsManager.ReadVersioningManagerRefreshPeriod();

        private readonly SimpleTimer refreshTimer;

        public TimerRefresher()
        {
            log.Debug("Use TimerRefresher period={0}(minutes)", refreshTimeSpan.TotalMinutes);
            refreshTimer = new SimpleTimer(RaiseEvent, refreshTimeSpan);
        }

        public event Action Refresh;

        public void Start()
        {
            log.Debug("{");

            try
            {
                refreshTimer.Start();
            }
            finally
            {
                log.Debug("}");
            }
        }
        public void RefreshNow()
        {
            log.Debug("{");

            try
            {
                refreshTimer.ForceExecuteAction();
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void Stop()
        {
            log.Debug("{");

            try
            {
                refreshTimer.Stop();
            }
            finally
            {
                log.Debug("}");
            }
        }

        public void Close()
        {
            log.Debug("{");

            try
            {
                refreshTimer.Close();
            }
            finally
            {
                log.Debug("}");
            }
        }

        private void RaiseEvent()
        {
            // Copying to a local protects against an unsubscribe that happens between the check
            // and the call.
            var handler = Refresh;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
