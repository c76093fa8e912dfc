/*
 * Keyed collection of ColumnWithValue entries looked up by their TableColumn; the second
 * constructor adds one entry per given column, in order.
 */
using System.Linq;
using JalneBex.Common.Collections;

namespace JalneBex.QcProjects.Tables
{
	public class ColumnWithValueCollection : SimpleKeyedCollection<TableColumn, ColumnWithValue>
	{
		public ColumnWithValueCollection() :
			base(c => c.Column)
		{
		}

		public ColumnWithValueCollection(System.Collections.Generic.IEnumerable<TableColumn> columns) :
			this()
		{
			AddRange(columns.Select(c => new ColumnWithValue(c)));
		}
	}
}
