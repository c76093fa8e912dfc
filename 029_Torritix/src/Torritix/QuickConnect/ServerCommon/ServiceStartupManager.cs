namespace Torritix.QuickConnect.ServerCommon
{
    /// <summary>
    /// The start-up manager that CommonManagers hands out; no caller uses a member of it yet.
    /// </summary>
    public interface IServiceStartupManager
    {
    }

    public class ServiceStartupManager : IServiceStartupManager
    {
    }
}
