/*
 * A transaction handle tied to its connection, ended by Commit or Rollback, and disposable.
 */
using System;

namespace JalneBex.QcDbConnection
{
	public interface IQcDbTransaction : IDisposable
	{
		IQcDbConnection Connection { get; }

		void Commit();

		void Rollback();
	}
}
