using System.IdentityModel.Claims;
using System.ServiceModel;
using NLog;

namespace Torritix.QuickConnect.ServerCommon.ServiceSecurity
{
    public class QcAuthorizationManager : ServiceAuthorizationManager
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Grants access when a system-issued claim set holds the Administrator claim, or an
        /// AllowedOperation claim whose resource equals the incoming action. Claim sets from other
        /// issuers are ignored.
        /// </summary>
        protected override bool CheckAccessCore(OperationContext operationContext)
        {
            // note that in case oneway message RequestContext is null, so the action is taken from the incoming headers
            string action = operationContext.IncomingMessageHeaders.Action;

            foreach (ClaimSet claimSet in operationContext.ServiceSecurityContext.AuthorizationContext.ClaimSets)
            {
                if (claimSet.Issuer == ClaimSet.System)
                {
                    // Any Administrator claim allows every action; the loop returns on its first
                    // item.
                    foreach (Claim claim in claimSet.FindClaims("urn:claimType-quickconnect-com:ActiveRolesServer:QuickConnect:Administrator", Rights.PossessProperty))
                    {
                        return true;
                    }

                    foreach (Claim claim in claimSet.FindClaims("urn:claimType-quickconnect-com:ActiveRolesServer:QuickConnect:AllowedOperation", Rights.PossessProperty))
                    {
                        // Ordinal, case-sensitive comparison of the full action string.
                        if (action == claim.Resource.ToString())
                        {
                            // exit if action claim is found
                            return true;
                        }
                    }
                }
            }

            // Denials are logged with the caller's Windows SID.
            log.Warn("The identity '{0}' has no rights to access Action '{1}'",
                operationContext.ServiceSecurityContext.WindowsIdentity.User.Value, action);

            // if we have not find any match then there are no claims
            return false;
        }
    }
}
