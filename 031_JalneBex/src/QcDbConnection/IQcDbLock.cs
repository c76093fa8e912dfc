/*
 * A named database lock handle reporting its mode and owner, released through ReleaseLock or
 * disposed.
 */
using System;
namespace JalneBex.QcDbConnection
{
	public interface IQcDbLock : IDisposable
	{
		string LockName { get; }

		DbLockMode Mode { get; }

		DbLockOwner Owner { get; }

		void ReleaseLock();
	}
}
