namespace Torritix.QuickConnect.UI.ToolsAndSettingsMenu
{
    public partial class ServicePortSelectionDialog
    {
        /// <summary>
        /// Whether the dialog shows its page title; off when the port is changed while running.
        /// </summary>
        public bool ShowPageTitle { get; set; } = true;
    }
}
