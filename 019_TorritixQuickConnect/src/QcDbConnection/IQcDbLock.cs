using System;

namespace Torritix.QuickConnect.QcDbConnection
{
	/// <summary>
	/// Supports the database locking mechanism
	/// </summary>
	public interface IQcDbLock : IDisposable
	{
		/// <summary>
		/// Gets the name of the lock.
		/// </summary>
		/// <value>
		/// The name of the lock.
		/// </value>
		string LockName { get; }

		/// <summary>
		/// Gets the lock mode.
		/// </summary>
		/// <value>
		/// The lock mode.
		/// </value>
		DbLockMode Mode { get; }

		/// <summary>
		/// Gets the lock owner.
		/// </summary>
		/// <value>
		/// The lock owner.
		/// </value>
		DbLockOwner Owner { get; }

		/// <summary>
		/// Releases the lock.
		/// </summary>
		void ReleaseLock();
	}
}
