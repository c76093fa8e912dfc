/*
 * Plain enum with no data contract attributes; Provision is the default value 0.
 */
namespace Torritix.QuickConnect.ServiceModel.Internal
{
   public enum RequestType
   {
      Provision,
      Deprovision,
      Update
   }
}
