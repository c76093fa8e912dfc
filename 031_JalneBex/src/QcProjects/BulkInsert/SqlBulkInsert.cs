/*
 * Streams a sequence of T into a SQL Server table through SqlBulkCopy. The sequence is wrapped in
 * a forward-only IDataReader, and each Read converts the next item to a TableRecord through
 * recordCreator. GetValue(i) then looks up the destination table's column i in that record, so
 * rows are matched to columns by ordinal. Items are converted one at a time as SqlBulkCopy reads
 * them rather than buffered. BatchSize and BulkInsertTimeout pass straight through to the
 * SqlBulkCopy instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using JalneBex.QcProjects.Tables;

namespace JalneBex.QcProjects.BulkInsert
{
	public class SqlBulkInsert<T> : IBulkInsert<T>
	{
		/// <summary>
		/// Each instance owns one SqlBulkCopy and releases it in Dispose.
		/// </summary>
		readonly SqlBulkCopy sqlBulkCopy;
		readonly Converter<T, TableRecord> recordCreator;
		/// <summary>
		/// The destination table supplies both the bulk-copy table name and the column order that
		/// GetValue uses.
		/// </summary>
		readonly StorageTable destinationTable;

		class InternalDataReaderImpl : IDataReader
		{
			readonly SqlBulkInsert<T> parent;
			readonly IEnumerator<T> enumerator;
			bool isClosed = false;

			/// <summary>
			/// This holds the row from the latest successful Read. It is null before the first Read
			/// and after the sequence ends.
			/// </summary>
			TableRecord currentRecord;

			public InternalDataReaderImpl(IEnumerable<T> objects, SqlBulkInsert<T> parent)
			{
				this.parent = parent;
				this.enumerator = objects.GetEnumerator();
			}

			public void Close()
			{
				// The flag makes Close safe to call repeatedly, so the enumerator is disposed only
				// once.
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
				get { return this.isClosed; }
			}

			public bool NextResult()
			{
				throw new Exception("The method or operation is not implemented.");
			}

			public bool Read()
			{
				if (isClosed) throw new InvalidOperationException();

				if (enumerator.MoveNext())
				{
					// Conversion happens lazily here, so an exception thrown by recordCreator
					// surfaces from SqlBulkCopy.WriteToServer.
					currentRecord = parent.recordCreator(enumerator.Current);
					return true;
				}
				else
				{
					currentRecord = null;
					return false;
				}
			}

			public int RecordsAffected
			{
				// By IDataReader convention, -1 means no rows were modified by this reader.
				get { return -1; }
			}

			public void Dispose()
			{
				Close();
			}

			public int FieldCount
			{
				// The field count is the destination table's column count, so ordinals 0 to
				// Count-1 map directly onto Columns.
				get { return this.parent.destinationTable.Columns.Count; }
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
				// GetValue throws when called before the first Read or after Read has returned
				// false.
				if (this.currentRecord == null) throw new InvalidOperationException();
				// For example, GetValue(2) returns the current record's value for the third column
				// of destinationTable.
				TableColumn column = this.parent.destinationTable.Columns[i];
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
				get { return this.GetValue(i); }
			}
		}

		/// <summary>
		/// Uses default options and no external transaction.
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
			// With a connection string, SqlBulkCopy opens and closes its own connection during
			// WriteToServer.
			this.sqlBulkCopy = new SqlBulkCopy(connectionString, copyOptions);
			// The table name is bracketed, so Orders becomes [Orders], which lets names with
			// spaces work.
			this.sqlBulkCopy.DestinationTableName = string.Format("[{0}]", destinationTable.TableName);
		}

		public SqlBulkInsert(SqlConnection connection, SqlBulkCopyOptions copyOptions, SqlTransaction externalTransaction, StorageTable destinationTable, Converter<T, TableRecord> recordCreator)
		{
			this.destinationTable = destinationTable;
			this.recordCreator = recordCreator;
			// The caller owns the connection, and rows join externalTransaction when one is given.
			this.sqlBulkCopy = new SqlBulkCopy(connection, copyOptions, externalTransaction);
			this.sqlBulkCopy.DestinationTableName = string.Format("[{0}]", destinationTable.TableName);
		}

		#region IBulkInsert<T> Members

		public int BatchSize
		{
			// A BatchSize of 0, which is SqlBulkCopy's default, sends all rows as a single batch.
			get { return this.sqlBulkCopy.BatchSize; }
			set { this.sqlBulkCopy.BatchSize = value; }
		}

		public int BulkInsertTimeout
		{
			// The timeout is in seconds, and 0 means no limit.
			get { return this.sqlBulkCopy.BulkCopyTimeout; }
			set { this.sqlBulkCopy.BulkCopyTimeout = value; }
		}

		public void WriteToServer(IEnumerable<T> objects)
		{
			if (objects == null) throw new ArgumentNullException();

			// The using block disposes the enumerator even when WriteToServer throws.
			using (InternalDataReaderImpl reader = new InternalDataReaderImpl(objects, this))
			{
				this.sqlBulkCopy.WriteToServer(reader);
			}
		}

		#endregion

		#region IDisposable Members

		public virtual void Dispose()
		{
			// The cast is needed because SqlBulkCopy implements IDisposable.Dispose explicitly.
			if (this.sqlBulkCopy != null)
				((IDisposable)(this.sqlBulkCopy)).Dispose();
		}

		#endregion



	}

}
