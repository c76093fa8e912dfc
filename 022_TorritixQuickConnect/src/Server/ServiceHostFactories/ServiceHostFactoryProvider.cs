/*
 * Holds one shared instance of each host factory, built by static initializers before first use.
 * The read-only properties hand that same instance to every caller.
 */
namespace Torritix.QuickConnect.Server.ServiceHostFactories
{
    internal static class ServiceHostFactoryProvider
    {
        static ManagementShellHostFactory managementShellHostFactory = new ManagementShellHostFactory();
        static QCServiceHostFactory qcServiceHostFactory = new QCServiceHostFactory();

        public static ManagementShellHostFactory ManagementShellHostFactory
        {
            get { return managementShellHostFactory;}
        }

        public static QCServiceHostFactory QCServiceHostFactory
        {
            get { return qcServiceHostFactory; }
        }
    }
}
