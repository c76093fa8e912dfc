/*
 * Runs the remote connectors server from a console until the user enters a line, then stops it.
 */
using System;
using Torritix.QuickConnect.RemoteConnectorsServer;

namespace Torritix.QuickConnect.RemoteConnectorsHosts
{
  internal class Program
  {
    private static void Main(string[] args)
    {
      Console.WriteLine("'Quick Connect Remote Connectors Host' console server starting...");
      QCRemoteConnectorsServerRunner runner = new QCRemoteConnectorsServerRunner();
      try
      {
        runner.Start();
        Console.WriteLine("'Quick Connect Remote Connectors Host' console server started. Press any key to stop.");
        Console.ReadLine();
      }
      finally
      {
        // Stop runs even if Start throws, so a partly started runner still gets shut down.
        runner.Stop();
      }
    }
  }
}
