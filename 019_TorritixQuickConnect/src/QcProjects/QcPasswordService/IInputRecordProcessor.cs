using System;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.QcProjects.QcPasswordService
{
	/// <summary>
	/// Provides control over inputRecord.
	/// </summary>
	public interface IInputRecordProcessor : IDisposable
	{
		/// <summary>
		/// Gets the input record.
		/// </summary>
		InputRecord InputRecord { get; }

		/// <summary>
		/// Save password for input record
		/// </summary>
		/// <param name="passwordOperation"></param>
		void SavePasswordOperation(PasswordOperationEntry passwordOperation);

		/// <summary>
		/// Deletes the input record.
		/// </summary>
		void DeleteInputRecord();

		/// <summary>
		/// Commits changes if any.
		/// </summary>
		void Commit();
	}
}
