/*
 * Supplies the versioning refresh strategy, which is always a timer that raises Refresh at a
 * period read from the registry settings. Start, RefreshNow, Stop and Close each pass straight to
 * the SimpleTimer, wrapped in paired debug log braces.
 */
using System;
using NLog;
using JalneBex.Common.Tools;

namespace JalneBex.QcProjects.ConfigurationVersioning
{
    internal static class RefreshingStrategyFactory
    {
        public static IRefreshingStrategy CreateRefresher()
        {
            return new TimerRefresher();
        }
    }

    internal class TimerRefresher : IRefreshingStrategy
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public TimerRefresher()
        {
            // refreshTimeSpan is set by a field initializer, so it is already read when the
            // constructor body logs it and hands it to the timer.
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
                // Logged in finally so the closing brace appears even when the timer call throws.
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
            // With no subscribers a timer tick does nothing.
            if (Refresh != null) Refresh();
        }

        private readonly SimpleTimer refreshTimer;
        private readonly TimeSpan refreshTimeSpan = RegistrySettingsManager.ReadVersioningManagerRefreshPeriod();
    }
}
