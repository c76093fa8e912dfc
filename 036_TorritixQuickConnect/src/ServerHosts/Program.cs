/*
 * Entry point that either hands command-line arguments to Tools.ProcessCommandLine or, when
 * started with no arguments, runs WinServiceServerHost as a Windows service.
 */
using System.ServiceProcess;
using NLog;

using Torritix.QuickConnect.Server;

namespace Torritix.QuickConnect.ServerHosts
{
    internal static class Program
    {
        private static Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Any argument at all selects the command-line path; only an empty argument list
            // starts the service.
            if (args.Length > 0)
            {
                Tools.ProcessCommandLine(args);
            }
            else
            {
                ServiceBase[] ServicesToRun;

                ServicesToRun = new ServiceBase[] 
			    { 
					new WinServiceServerHost()
			    };

                // ServiceBase.Run blocks until the service stops, so Main returns only then.
                ServiceBase.Run(ServicesToRun);
            }
        }
    }
}
