/*
 * Describes a database table by its name, columns, primary-key columns, indexes and foreign keys,
 * and subclasses fill it in from their constructors. The shorter constructors chain to the full
 * one and supply empty collections. The properties return the stored collection instances
 * themselves. Adding to Columns or ForeignKeys therefore changes the table definition directly.
 */
using System.Collections.Generic;

namespace JalneBex.QcProjects.Tables
{
	public class StorageTable
	{
		readonly string tableName;
		readonly TableColumnCollection columns;
		/// <summary>
		/// Unlike the other collections, this one is always created here and cannot be passed in
		/// through a constructor.
		/// </summary>
		readonly TableColumnCollection primaryKeyColumns = new TableColumnCollection();
		readonly List<TableIndex> indexes;
		readonly List<TableForeignKey> foreignKeys;

		/// <summary>
		/// The usual entry point for subclasses: it starts with empty columns, indexes and foreign
		/// keys, which the subclass then adds to.
		/// </summary>
		public StorageTable(string tableName) : this(tableName, new TableColumnCollection())
		{
		}

		public StorageTable(string tableName, TableColumnCollection columns) : this(tableName, columns, new List<TableIndex>(), new List<TableForeignKey>())
		{
		}

		public StorageTable(string tableName, TableColumnCollection columns, List<TableIndex> indexes) : this(tableName, columns, indexes, new List<TableForeignKey>())
		{
		}

		/// <summary>
		/// Stores the given collections as they are, without copying, so a caller that keeps a
		/// reference shares them with this table.
		/// </summary>
		public StorageTable(string tableName, TableColumnCollection columns, List<TableIndex> indexes, List<TableForeignKey> foreignKeys)
		{
			this.tableName = tableName;
			this.columns = columns;
			this.indexes = indexes;
			this.foreignKeys = foreignKeys;
		}

		public string TableName
		{
			get { return tableName; }
		}

		public TableColumnCollection Columns
		{
			get { return columns; }
		}

		public TableColumnCollection PrimaryKeyColumns
		{
			get { return primaryKeyColumns; }
		}

		public List<TableIndex> Indexes
		{
			get { return indexes; }
		}

		public List<TableForeignKey> ForeignKeys
		{
			get { return foreignKeys; }
		}
	}
}
