/*
 * Returns a new TimerRefresher on every call, as the only refreshing strategy.
 */
using Microsoft.Win32;
using NLog;
using Torritix.QuickConnect.Common;

namespace Torritix.QuickConnect.QcProjects.ConfigurationVersioning
{
    internal static class RefreshingStrategyFactory
    {
        public static IRefreshingStrategy CreateRefresher()
        {
            return new TimerRefresher();
        }
    }
}
