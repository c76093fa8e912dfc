using System.DirectoryServices;

namespace Torritix.QuickConnect.Connectors.AdsiConnector.ControlsStrategies
{
    /// <summary>
    /// Lets callers always call ApplyControls without checking for null when no directory controls
    /// apply.
    /// </summary>
    internal class NoControlsStrategy : IControlsStrategy
    {
        /// <summary>
        /// Singleton object, which represents "NoControlsStrategy"
        /// </summary>
        public static readonly NoControlsStrategy Instance = new NoControlsStrategy();

        /// <summary>
        /// Private, so Instance is the only object; compare by reference if needed.
        /// </summary>
        private NoControlsStrategy()
        { /* do nothing */ }

        /// <summary>
        /// Action performing nothing in case no controls should be applied
        /// </summary>
        /// <param name="dirEntry">Entry for applying controls, not used in this strategy</param>
        public void ApplyControls(DirectoryEntry dirEntry)
        { /* doing nothing */ }
    }
}
