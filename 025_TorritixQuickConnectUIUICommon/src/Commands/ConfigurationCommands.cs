using System.Windows.Input;

namespace Torritix.QuickConnect.UI.UICommon.Commands
{
    /// <summary>
    /// Commands on the DN containers of a configuration filter; handled through CommandBindings of the element that shows them.
    /// </summary>
    public static class ConfigurationCommands
    {
        public static readonly RoutedUICommand CommandAddDNContainer = new RoutedUICommand("CommandAddDNContainer", "CommandAddDNContainer", typeof(ConfigurationCommands));
        public static readonly RoutedUICommand CommandRemoveDNContainer = new RoutedUICommand("CommandRemoveDNContainer", "CommandRemoveDNContainer", typeof(ConfigurationCommands));
    }
}
