/*
 * Impersonates a Windows identity for as long as the object lives, suited to a using block. A null
 * identity impersonates nothing, and Dispose reverts the impersonation once, clearing the saved
 * context so that repeated calls do nothing.
 */
using System;
using System.Security.Principal;

namespace Torritix.QuickConnect.Common.SecurityUtils
{
    public class ImpersonationContext : IDisposable
    {
        private WindowsImpersonationContext savedContext;

        public ImpersonationContext(WindowsIdentity identity)
        {
            if (identity != null)
            {
                savedContext = identity.Impersonate();
            }
        }

        #region IDisposable Members
        public void Dispose()
        {
            if (savedContext != null)
            {
                savedContext.Undo();

                savedContext.Dispose();
                savedContext = null;
            }
        }

        #endregion
    }
}
