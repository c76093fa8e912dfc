/*
 * Registers the service, running under LocalSystem, for installation tools, then appends the event
 * log installer after both.
 */
using System.ComponentModel;
using System.Configuration.Install;

namespace Torritix.QuickConnect.RemoteConnectorsHosts
{
    [RunInstaller( true )]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            this.InitializeComponent();
            this.InitializeEventLogInstaller();
        }
    }
}
