/*
 * Streams a sequence of objects into a SQL Server table through SqlBulkCopy, without building a
 * DataTable first. WriteToServer wraps the sequence in a private IDataReader that SqlBulkCopy
 * pulls from. Each Read advances the enumerator and converts the current item with the record
 * creator. GetValue then returns that record's value for the destination table's column at the
 * requested ordinal. Items are therefore converted one at a time as the copy proceeds. The
 * reader's column count and column order both come from the destination table's column collection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torritix.QuickConnect.QcProjects.Tables;

namespace Torritix.QuickConnect.QcProjects.BulkInsert
{
	public class SqlBulkInsert<T> : IBulkInsert<T>, IDisposable
	{
		readonly SqlBulkCopy sqlBulkCopy;
		readonly Converter<T, TableRecord> recordCreator;
		readonly StorageTable destinationTable;

		/// <summary>
		/// Works on an existing connection with default copy options and no external transaction.
		/// </summary>
		public SqlBulkInsert(SqlConnection connection, StorageTable destinationTable, Converter<T, TableRecord> recordCreator)
			: this(connection, SqlBulkCopyOptions.Default, null, destinationTable, recordCreator)
		{
		}

		public SqlBulkInsert(string connectionString, StorageTable destinationTable, Converter<T, TableRecord> recordCreator)
			: this(connectionString, SqlBulkCopyOptions.Default, destinationTable, recordCreator)
		{
		}

		public SqlBulkInsert(string connectionString, SqlBulkCopyOptions copyOptions, StorageTable destinationTable, Converter<T, TableRecord> recordCreator)
		{
			this.destinationTable = destinationTable;
			this.recordCreator = recordCreator;
			sqlBulkCopy = new SqlBulkCopy(connectionString, copyOptions);
			// The brackets quote the name, so a table named clearSyncHistorySettings is addressed
			// as [clearSyncHistorySettings].
			sqlBulkCopy.DestinationTableName = String.Format("[{0}]", destinationTable.TableName);
		}

		public SqlBulkInsert(SqlConnection connection, SqlBulkCopyOptions copyOptions, SqlTransaction externalTransaction, StorageTable destinationTable, Converter<T, TableRecord> recordCreator)
		{
			this.destinationTable = destinationTable;
			this.recordCreator = recordCreator;
			sqlBulkCopy = new SqlBulkCopy(connection, copyOptions, externalTransaction);
			sqlBulkCopy.DestinationTableName = String.Format("[{0}]", destinationTable.TableName);
		}

		/// <summary>
		/// Passed straight through to SqlBulkCopy, so a new value applies to the next WriteToServer
		/// call.
		/// </summary>
		public int BatchSize
		{
			get { return sqlBulkCopy.BatchSize; }
			set { sqlBulkCopy.BatchSize = value; }
		}

		/// <summary>
		/// Maps to SqlBulkCopy.BulkCopyTimeout, which is measured in seconds.
		/// </summary>
		public int BulkInsertTimeout
		{
			get { return sqlBulkCopy.BulkCopyTimeout; }
			set { sqlBulkCopy.BulkCopyTimeout = value; }
		}

		public void WriteToServer(IEnumerable<T> objects)
		{
			if (objects == null) throw new ArgumentNullException();

			// The reader is disposed whether the copy finishes or throws, and disposing it
			// disposes the sequence's enumerator.
			using (var internalReader = new InternalDataReaderImpl(objects, this))
			{
				sqlBulkCopy.WriteToServer(internalReader);
			}
		}

		/// <summary>
		/// Releases the underlying SqlBulkCopy through its IDisposable interface.
		/// </summary>
		public virtual void Dispose()
		{
			if (sqlBulkCopy != null)
			{
				((IDisposable)sqlBulkCopy).Dispose();
			}
		}

		/// <summary>
		/// Presents the sequence as a single forward-only result set. Read, FieldCount, GetValue
		/// and the integer indexer carry the data; the other accessors throw.
		/// </summary>
		class InternalDataReaderImpl : IDataReader
		{
			readonly SqlBulkInsert<T> parent;
			readonly IEnumerator<T> enumerator;
			bool isClosed;
			TableRecord currentRecord;

			public InternalDataReaderImpl(IEnumerable<T> objects, SqlBulkInsert<T> parent)
			{
				this.parent = parent;
				// The enumerator is taken once, here, so each WriteToServer call walks the
				// sequence a single time.
				enumerator = objects.GetEnumerator();
			}

			public void Close()
			{
				// The flag makes Close idempotent, so calling Dispose after an explicit Close does
				// not dispose the enumerator twice.
				if (!isClosed)
				{
					enumerator.Dispose();
					isClosed = true;
				}
			}

			public int Depth
			{
				get { throw new Exception("The method or operation is not implemented."); }
			}

			public DataTable GetSchemaTable()
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public bool IsClosed
			{
				get { return isClosed; }
			}

			public bool NextResult()
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public bool Read()
			{
				// Reading after Close is refused instead of touching a disposed enumerator.
				if (isClosed) throw new InvalidOperationException();
				if (enumerator.MoveNext())
				{
					// Each item is converted only when SqlBulkCopy asks for the next row, so an
					// exception from the converter surfaces from inside WriteToServer.
					currentRecord = parent.recordCreator(enumerator.Current);
					return true;
				}

				// Clearing the record at the end makes any later GetValue throw instead of
				// returning the last row again.
				currentRecord = null;
				return false;
			}

			public int RecordsAffected
			{
				// -1 follows the IDataReader convention for a reader that changed no rows.
				get { return -1; }
			}

			public void Dispose()
			{
				Close();
			}

			public int FieldCount
			{
				// Taken from the destination table, so ordinal i is always the table's i-th
				// column, and the record creator must supply a value for each of them.
				get { return parent.destinationTable.Columns.Count; }
			}

			public bool GetBoolean(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public byte GetByte(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public char GetChar(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public IDataReader GetData(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public string GetDataTypeName(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public DateTime GetDateTime(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public decimal GetDecimal(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public double GetDouble(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public Type GetFieldType(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public float GetFloat(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public Guid GetGuid(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public short GetInt16(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public int GetInt32(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public long GetInt64(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public string GetName(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public int GetOrdinal(string name)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public string GetString(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public object GetValue(int i)
			{
				if (currentRecord == null) throw new InvalidOperationException();
				// The ordinal indexes the destination table's columns, so 0 is its first column.
				// The value is then looked up in the current record by that column object, not by
				// position in the record.
				var column = parent.destinationTable.Columns[i];
				return currentRecord.GetColumnValue(column);
			}

			public int GetValues(object[] values)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public bool IsDBNull(int i)
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public object this[string name]
			{
				get { throw new Exception("The method or operation is not implemented."); }
			}

			public object this[int i]
			{
				get { return GetValue(i); }
			}
		}
	}
}
