/*
 * Runs the Quick Connect server as a console process: any command-line arguments go to
 * Tools.ProcessCommandLine and the program exits, otherwise it starts a QuickConnectServerRunner,
 * waits for a console line and then stops it.
 */
using NLog;
using System;
using Torritix.QuickConnect.Server;

namespace Torritix.QuickConnect.ServerHosts
{
    class Program
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                Tools.ProcessCommandLine(args);

                return;
            }

            Console.WriteLine("'Quick Connect' console server starting...");

            QuickConnectServerRunner consoleServer = new QuickConnectServerRunner();

            try
            {
                consoleServer.Start();
                Console.WriteLine("'Quick Connect' console server started. Press any key to stop.");
                Console.ReadLine();
            }
            finally
            {
                // Stop runs even when Start throws, so a partly started server still gets shut
                // down.
                consoleServer.Stop();
            }
        }
    }
}
