using System.DirectoryServices;

namespace Torritix.QuickConnect.Connectors.AdConnectorBase.ControlsStrategies
{
    /// <summary>
    /// Applies server controls to a directory entry before it is used.
    /// </summary>
    public interface IControlsStrategy
    {
        void ApplyControls(DirectoryEntry dirEntry);
    }
}
