/*
 * Extends IOperation with a second IOperation exposed as OriginalOperation.
 */
namespace Torritix.QuickConnect.ServiceModel.Internal
{
   public interface IRollbackOperation : IOperation
   {
      IOperation OriginalOperation { get; }
   }
}
