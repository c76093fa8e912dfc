/*
 * Wraps one pending password operation, saving its result or deleting it, finalized by Commit; it
 * is disposable.
 */
using System;
using JalneBex.PasswordService.Entries;

namespace JalneBex.QcProjects.QcPasswordService
{
	public interface IOperationProcessor : IDisposable
	{
		PasswordOperationEntry Operation { get; }
		void SaveOperationResult();
		void DeleteOperation();
		void Commit();
	}
}
