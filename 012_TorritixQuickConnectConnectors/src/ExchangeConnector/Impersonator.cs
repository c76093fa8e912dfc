using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector
{
    /// <summary>
    /// Runs the calling thread as the given Windows account until disposed (the Exchange 2007 local
    /// shell runs as the connection's account). A null domain means the local account database or a
    /// UPN user name.
    /// </summary>
    class Impersonator : IDisposable
    {
        const int LOGON32_LOGON_INTERACTIVE = 2;
        const int LOGON32_PROVIDER_DEFAULT = 0;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr handle);

        WindowsImpersonationContext context;

        public Impersonator(string userName, string domainName, string password)
        {
            IntPtr token;
            if (!LogonUser(userName, domainName, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out token))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            try
            {
                context = new WindowsIdentity(token).Impersonate();
            }
            finally
            {
                CloseHandle(token);
            }
        }

        public void Dispose()
        {
            if (context != null)
            {
                context.Undo();
                context = null;
            }
        }
    }
}
