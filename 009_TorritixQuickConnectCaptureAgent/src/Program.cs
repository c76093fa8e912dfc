namespace Torritix.QuickConnect.CaptureAgentService
{
  using System.ServiceProcess;

  internal static class Program
  {
    /// <summary>
    /// The main entry point: runs the capture agent's service (launched by the service control manager, or by
    /// mono-service).
    /// </summary>
    private static void Main()
    {
      ServiceBase.Run(new ServiceBase[] { new CaptureAgentService() });
    }
  }
}
