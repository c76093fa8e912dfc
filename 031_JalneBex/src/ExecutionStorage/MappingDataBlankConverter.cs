/*
 * Builds the delegate that turns a mapping data blank into one MappingDataTable row. It fills the
 * id and side columns, then walks every rule's condition columns in order and copies each
 * non-empty value.
 */
using System;
using JalneBex.QcProjects.Tables;

namespace JalneBex.ExecutionStorage {
	internal static class MappingDataBlankConverter {
		public static Converter<IMappingDataBlank, TableRecord> GetConverter(MappingDataTable table) {
			return forObject => {
				                    var blank = forObject as MappingDataBlank;
				                    // Any other IMappingDataBlank implementation, or null, throws
				                    // here, because only MappingDataBlank is handled.
				                    if (blank == null) throw new InvalidOperationException();
				                    var record = new TableRecord(table.Columns);
				                    record.SetColumnValue(MappingDataTable.IdColumn, blank.SystemEntryId);
				                    // The stored bit is the inverse of IsSourceSide, so a
				                    // source-side blank gets false and a target-side blank gets
				                    // true.
				                    record.SetColumnValue(MappingDataTable.SideColumn, !blank.IsSourceSide);
				                    foreach (var columns in table.MappingColumns) {
					                    foreach (MappingConditionColumn mappingCondition in columns) {
						                    string value = blank[mappingCondition.MappingRuleId, mappingCondition.MappingConditionId];
						                    // Null or empty values are not set on the record, so a
						                    // condition with no data is not given a value.
						                    if (!string.IsNullOrEmpty(value)) {
							                    record.SetColumnValue(mappingCondition, value);
						                    }
					                    }
				                    }
				                    return record;
			                    };
		}
	}
}
