/*
 * Outcome of opening a service host, separating an address already in use from any other failure.
 */
namespace Torritix.QuickConnect.ServiceModel.Internal
{
   public enum ServiceHostOpeningResult
   {
      Success,
      AddressAlreadyInUse,
      OtherError
   }
}
