/*
 * Provides one shared controls strategy that leaves the directory entry unchanged, for callers
 * that need an IControlsStrategy but apply no controls.
 */
using System.DirectoryServices;
using Torritix.QuickConnect.Connectors.AdsiConnector.ControlsStrategies;

namespace Torritix.QuickConnect.Connectors.AdConnectorBase.ControlsStrategies
{
    class NoControlsStrategy : IControlsStrategy
    {
        public static readonly NoControlsStrategy Instance = new NoControlsStrategy();

        /// <summary>
        /// With the constructor private, Instance is the only object of this type.
        /// </summary>
        private NoControlsStrategy() { }

        public void ApplyControls(DirectoryEntry dirEntry)
        {
            // do nothing
        }
    }
}
