namespace Torritix.QuickConnect.ServiceModel.Internal
{
   /// <summary>
   /// The configuration a mapping run ran with, as the sync history keeps it.
   /// </summary>
   public interface IMappingRunConfiguration : ISyncRunConfiguration
   {
   }
}
