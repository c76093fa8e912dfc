using System.ServiceModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Service operation contract for exposing mapping operation rollback methods.
    /// </summary>
    [ServiceContract(Namespace = "QuickConnect")]
    public interface IQcRollback
    {
        /// <summary>
        /// Rollback a mapping operation.
        /// </summary>
        /// <param name="operation">The operation to rollback.</param>
        [OperationContract]
        void Rollback(SyncHistoryOperation operation);
    }
}
