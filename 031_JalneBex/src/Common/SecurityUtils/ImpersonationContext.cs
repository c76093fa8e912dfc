/*
 * Impersonates the given Windows identity from construction until Dispose reverts it; a null
 * identity makes both steps do nothing.
 */
using System.Security.Principal;

namespace JalneBex.Common.SecurityUtils
{
    /// <summary>
    /// Utility class that executes certain action
    /// under different account (impersonation)
    /// </summary>
    public class ImpersonationContext : System.IDisposable
    {
        private System.Security.Principal.WindowsImpersonationContext savedContext;

        public ImpersonationContext(WindowsIdentity identity)
        {
            if (identity != null)
            {
                savedContext = identity.Impersonate();
            }
        }

        public void Dispose()
        {
            // Clearing the saved context makes a second Dispose a no-op.
            if (savedContext != null)
            {
                savedContext.Undo();
                savedContext.Dispose();
                savedContext = null;
            }
        }
    }
}
