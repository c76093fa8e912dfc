using System.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
	/// <summary>
	/// Rolls back synchronization operations.
	/// </summary>
	public interface IQcRollbackManager
	{
		/// <summary>
		/// Rolls back the single operation described by operationResult.
		/// </summary>
		void Rollback(QcOperationResult operationResult);
	}
}
