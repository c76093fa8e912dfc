/*
 * A column collection keyed by column name and compared without regard to case, so "Id" and "id"
 * are the same key. Every AddColumn overload ends in the base Add.
 */
using System.Collections.Generic;
using System.Data;
using JalneBex.Common.Collections;

namespace JalneBex.QcProjects.Tables {
	public class TableColumnCollection : SimpleKeyedCollection<string, TableColumn> {
		/// <summary>
		/// This key selector is what makes the column name the lookup key.
		/// </summary>
		static readonly System.Converter<TableColumn, string> columnNameConverter = c => c.Name;

		public TableColumnCollection()
			: base(columnNameConverter, System.StringComparer.OrdinalIgnoreCase) {
		}

		public TableColumnCollection(IEnumerable<TableColumn> columns)
			: this() {
			AddRange(columns);
		}

		public void AddColumn(string name, string type, SqlDbType dbType) {
			AddColumn(name, type, dbType, false);
		}

		public void AddColumn(string name, string type, SqlDbType dbType, bool autoGenerate) {
			AddColumn(new TableColumn(name, type, dbType, autoGenerate));
		}

		public void AddColumn(TableColumn column) {
			Add(column);
		}
	}
}
