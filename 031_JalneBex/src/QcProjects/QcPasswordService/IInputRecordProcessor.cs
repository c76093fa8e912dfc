/*
 * Wraps one pending input record: it saves a password operation and deletes the record, finalized
 * by Commit; it is disposable.
 */
using System;
using JalneBex.PasswordService.Entries;

namespace JalneBex.QcProjects.QcPasswordService
{
	public interface IInputRecordProcessor : IDisposable
	{
		InputRecord InputRecord { get; }
		void SavePasswordOperation(PasswordOperationEntry passwordOperation);
		void DeleteInputRecord();
		void Commit();
	}
}
