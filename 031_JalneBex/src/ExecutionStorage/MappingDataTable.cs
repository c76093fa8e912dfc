/*
 * Describes the per-run or per-step table that holds the mapping condition values of imported
 * objects. It has fixed id and side columns. After them come one group of condition columns for
 * each mapping rule passed in, so the table's shape follows that rule collection at construction
 * time.
 */
using System.Collections.Generic;
using System.Data;
using JalneBex.Common.Configuration;
using JalneBex.QcProjects.Tables;

namespace JalneBex.ExecutionStorage {
	
	/// <summary>
	/// Stores mapping datas for managed mapping
	/// </summary>
	internal class MappingDataTable : StorageTable {
		const string tableSuffix = "mappingData";

		public static readonly TableColumn IdColumn = new TableColumn("id", "int", SqlDbType.Int);
		public static readonly TableColumn SideColumn = new TableColumn("side", "bit", SqlDbType.Bit);

		/// <summary>
		/// Holds one entry per rule, in the order the rule collection enumerates.
		/// MappingDataBlankConverter walks this list to decide which values go into a row.
		/// </summary>
		readonly IList<MappingRuleColumns> mappingColumns = new List<MappingRuleColumns>();

		public MappingDataTable(long mappingRunId, MappingRuleCollection mappingRules)
			: this(TableUtils.GetTableName(mappingRunId, tableSuffix), mappingRules) {
		}

		public MappingDataTable(long workflowRunId, long stepRunId, MappingRuleCollection mappingRules)
			: this(TableUtils.GetTableName(workflowRunId, stepRunId, tableSuffix), mappingRules) {
		}

		private MappingDataTable(string tableName, MappingRuleCollection mappingRules)
			: base(tableName) {
			Columns.AddColumn(IdColumn);
			Columns.AddColumn(SideColumn);
			foreach (MappingRule mappingRule in mappingRules) {
				var mappingRuleColumns = new MappingRuleColumns(mappingRule);
				mappingColumns.Add(mappingRuleColumns);
				// The same columns are added both to the flat Columns collection used for the
				// table layout and to the per-rule list.
				Columns.AddRange(mappingRuleColumns);
			}
		}

		public IList<MappingRuleColumns> MappingColumns { get { return mappingColumns; } }
	}
}
