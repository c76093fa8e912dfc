/*
 * Builds a delegate that turns one mapping data blank into a record shaped for the given
 * MappingDataTable. It walks that table's rule columns, so each rule and condition the table
 * defines is read from the blank.
 */
using System;
using Torritix.QuickConnect.QcProjects.Tables;

namespace Torritix.QuickConnect.ExecutionStorage
{
    internal static class MappingDataBlankConverter
    {
        public static Converter<IMappingDataBlank, TableRecord> GetConverter(MappingDataTable table)
        {
            return delegate(IMappingDataBlank forObject)
            {
                // A null blank fails here with InvalidOperationException instead of failing later
                // inside the indexers.
                if (forObject == null)
                {
                    throw new InvalidOperationException();
                }
                TableRecord row = new TableRecord(table.Columns);

                row.SetColumnValue(MappingDataTable.IdColumn, forObject.SystemEntryId);
                // Side is stored inverted: a source-side blank writes false and a target-side
                // blank writes true.
                row.SetColumnValue(MappingDataTable.SideColumn, !forObject.IsSourceSide);
                foreach (MappingRuleColumns ruleCollumn in table.MappingColumns)
                {
                    foreach (MappingConditionColumn condition in ruleCollumn)
                    {
                        string value = forObject[condition.MappingRuleId, condition.MappingConditionId];
                        // A null or empty value leaves that condition column unset in the record.
                        if (!String.IsNullOrEmpty(value))
                        {
                            row.SetColumnValue(condition, value);                            
                        }
                    }
                    // A rule the blank never flagged reads as false, so this column is written for
                    // every rule.
                    row.SetColumnValue(ruleCollumn.IsFilteredColumn, forObject[ruleCollumn.MappingRuleId]);
                }

                return row;
            };
        }
    }
}
