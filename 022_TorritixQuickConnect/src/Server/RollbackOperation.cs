/*
 * Single-object operation that also keeps a reference to the operation it rolls back.
 */
namespace Torritix.QuickConnect.Server {
    using ServiceModel.Internal;
    using Torritix.QuickConnect.Server.SingleObjectOperations;

    /// <summary>
    /// RollbackOperation
    /// </summary>
    public class RollbackOperation : SingleObjectOperation, IRollbackOperation {
       
        public IOperation OriginalOperation { get; set; }
    }
}
