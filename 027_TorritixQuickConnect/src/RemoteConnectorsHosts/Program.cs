using System.ServiceProcess;

namespace Torritix.QuickConnect.RemoteConnectorsHosts
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            { 
                new WinServiceRemoteConnectorsHost() 
            };

            // Blocks until the services stop; the process must be launched by the service control
            // manager.
            ServiceBase.Run( ServicesToRun );
        }
    }
}
