/*
 * Has the same three names as RequestType, but Update comes before Deprovision here, so their
 * numeric values differ.
 */
namespace Torritix.QuickConnect.ServiceModel.Internal
{
   public enum SyncSettingsType
   {
      Provision,
      Update,
      Deprovision
   }
}
