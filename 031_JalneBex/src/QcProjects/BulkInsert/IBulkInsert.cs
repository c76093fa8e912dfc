/*
 * Writes a sequence of objects to the server, with a settable batch size and timeout.
 */
using System;
using System.Collections.Generic;

namespace JalneBex.QcProjects.BulkInsert
{
	public interface IBulkInsert<T> : IDisposable
	{
		int BatchSize { get; set; }

		int BulkInsertTimeout { get; set; }

		void WriteToServer(IEnumerable<T> objects);
	}
}
