using System.ServiceModel;
using JalneBex.SyncHistory;

namespace JalneBex.ServiceModel
{
    /// <summary>
    /// Contract of the rollback service as 5.3 clients call it: undoes one operation recorded in
    /// the sync history.
    /// </summary>
    [ServiceContract(Namespace = "JalneBex.ServiceModel.IQcRollback")]
    public interface IQcRollback
    {
        [OperationContract]
        void Rollback(SyncHistoryOperation operation);
    }
}
