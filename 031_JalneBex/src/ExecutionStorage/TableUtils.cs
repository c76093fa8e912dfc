/*
 * Builds table names by joining numeric run identifiers and a given name with underscores, one
 * form for step runs and one for mapping runs.
 */
using System;

namespace JalneBex.ExecutionStorage
{
    static class TableUtils
    {
        public static string GetTableName(long workflowRunId, long stepRunId, string name)
        {
            // For example, workflow run 5, step run 7 and name "out" give "5_7_out".
            return String.Format("{0}_{1}_{2}", workflowRunId, stepRunId, name);
        }

        public static string GetTableName(long mappingRunId, string name)
        {
            // For example, mapping run 3 and name "map" give "3_map".
            return String.Format("{0}_{1}", mappingRunId, name);
        }
    }
}
