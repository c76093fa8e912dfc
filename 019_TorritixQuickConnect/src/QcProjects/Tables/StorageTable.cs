/*
 * Holds the schema description of one table: its name, columns, indexes, foreign keys and an
 * optional primary key constraint. The shorter constructors chain to the full one, passing empty
 * lists and no constraint. Subclasses fill the exposed collections in their own constructors; the
 * schedule table does this with its columns and its foreign key.
 */
using System.Collections.Generic;

namespace Torritix.QuickConnect.QcProjects.Tables
{
	public class StorageTable
	{
		readonly string tableName;
		readonly TableColumnCollection columns;
		readonly List<TableIndex> indexes;
		readonly List<TableForeignKey> foreignKeys;
		PrimaryKeyConstraint primaryKeyConstraint;

		public StorageTable(string tableName)
			: this(tableName, new TableColumnCollection())
		{
		}

		public StorageTable(string tableName, TableColumnCollection columns)
			: this(tableName, columns, new List<TableIndex>(), new List<TableForeignKey>())
		{
		}

		public StorageTable(string tableName, TableColumnCollection columns, List<TableIndex> indexes)
			: this(tableName, columns, indexes, new List<TableForeignKey>())
		{
		}

		public StorageTable(string tableName, TableColumnCollection columns, List<TableIndex> indexes,  List<TableForeignKey> foreignKeys)
			: this(tableName, columns, indexes, foreignKeys, null)
		{
		}

		public StorageTable(string tableName, TableColumnCollection columns, List<TableIndex> indexes, List<TableForeignKey> foreignKeys, PrimaryKeyConstraint primaryKeyConstraint)
		{
			this.tableName = tableName;
			// Null collections are replaced with empty ones, so Columns, Indexes and ForeignKeys
			// are never null, while primaryKeyConstraint may stay null.
			this.columns = columns ?? new TableColumnCollection();
			this.indexes = indexes ?? new List<TableIndex>();
			this.foreignKeys = foreignKeys ?? new List<TableForeignKey>();
			this.primaryKeyConstraint = primaryKeyConstraint;
		}

		public string TableName
		{
			get { return tableName; }
		}

		public TableColumnCollection Columns
		{
			get { return columns; }
		}

		public List<TableIndex> Indexes
		{
			get { return indexes; }
		}

		public List<TableForeignKey> ForeignKeys
		{
			get { return foreignKeys; }
		}

		public PrimaryKeyConstraint PrimaryKeyConstraint
		{
			get { return primaryKeyConstraint; }
		}

		/// <summary>
		/// Each call replaces any earlier constraint rather than adding to it.
		/// </summary>
		public void SetPrimaryKeyConstraint(string name, TableColumn column)
		{
			primaryKeyConstraint = new PrimaryKeyConstraint(name, column);
		}

		public void SetPrimaryKeyConstraint(string name, IEnumerable<TableColumn> columns)
		{
			primaryKeyConstraint = new PrimaryKeyConstraint(name, new TableColumnCollection(columns));
		}
	}
}
