using System;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.QcProjects.QcPasswordService
{
	/// <summary>
	/// Provides a contract to the operation store.
	/// </summary>
	public interface IOperationProcessor : IDisposable
	{
		/// <summary>
		/// Gets the Operation.
		/// </summary>
		PasswordOperationEntry Operation { get; }

		/// <summary>
		/// Saves the operation.
		/// </summary>
		void SaveOperationResult();

		/// <summary>
		/// Deletes the operation.
		/// </summary>
		void DeleteOperation();

		/// <summary>
		/// Commits the changes.
		/// </summary>
		void Commit();
	}
}
