using System;
using System.Collections.Generic;

namespace Torritix.QuickConnect.QcProjects.BulkInsert
{
	/// <summary>
	/// supports the requirements of the bulk insert mechanism.
	/// </summary>
	/// <typeparam name="T">Objects being inserted</typeparam>
	public interface IBulkInsert<T> : IDisposable 
	{
		/// <summary>
		/// Gets or sets the size of the batch.
		/// </summary>
		/// <value>
		/// The size of the batch.
		/// </value>
		int BatchSize { get; set; }

		/// <summary>
		/// Gets or sets the bulk insert timeout.
		/// </summary>
		/// <value>
		/// The bulk insert timeout in seconds. Default is infinite.
		/// </value>
		int BulkInsertTimeout { get; set; }

		/// <summary>
		/// Writes T objects to the server.
		/// </summary>
		/// <param name="objects">The objects to write.</param>
		void WriteToServer(IEnumerable<T> objects);
	}
}
