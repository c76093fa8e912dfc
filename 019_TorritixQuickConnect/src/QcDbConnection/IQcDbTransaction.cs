using System;

namespace Torritix.QuickConnect.QcDbConnection
{
	/// <summary>
	/// Represents database transaction objects
	/// </summary>
	public interface IQcDbTransaction : IDisposable
	{
		/// <summary>
		/// Gets the database connection object which is associated with
		/// the current transaction
		/// </summary>
		/// <value>
		///   The <see cref="IQcDbConnection"/> object
		/// </value>
		IQcDbConnection Connection { get; }

		/// <summary>
		/// Commits the database transaction
		/// </summary>
		void Commit();

		/// <summary>
		/// Rolls back the database transaction
		/// </summary>
		void Rollback();

	}
}
