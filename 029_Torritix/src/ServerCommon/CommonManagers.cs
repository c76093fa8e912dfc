/*
 * Lazily creates one shared ServiceStartupManager and hands it out through the
 * IServiceStartupManager interface. The outer null test skips the lock once the instance exists.
 * The inner test, under the lock, stops two threads that both saw null from each creating an
 * instance.
 */
namespace ServerCommon
{
    public static class CommonManagers
    {
        private static Torritix.QuickConnect.ServerCommon.ServiceStartupManager serviceStartupManager;
        public static Torritix.QuickConnect.ServerCommon.IServiceStartupManager ServiceStartupManager
        {
            get
            {
                if (serviceStartupManager == null)
                {
                    lock (typeof(Torritix.QuickConnect.ServerCommon.ServiceStartupManager))
                    {
                        if (serviceStartupManager == null)
                        {
                            serviceStartupManager = new Torritix.QuickConnect.ServerCommon.ServiceStartupManager();
                        }
                    }
                }

                return serviceStartupManager;
            }
        }
    }
}
