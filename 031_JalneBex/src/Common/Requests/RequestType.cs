/*
 * Names three request kinds: provision, deprovision and update.
 */
namespace JalneBex.Common.Requests
{
    public enum RequestType
    {
        Provision,
        Deprovision,
        Update,
    }
}
