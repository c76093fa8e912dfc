namespace Torritix.QuickConnect.ExecutionStorage
{
    /// <summary>
    /// This is a central place to keep naming conventions fairly consistent
    /// for storage tables
    /// </summary>
    static class TableUtils
    {
        /// <summary>
        /// Ids are joined with underscores, e.g. (12, 34, "operations") gives "12_34_operations".
        /// Names begin with a digit, so SQL that uses them needs them bracketed or quoted.
        /// </summary>
        public static string GetTableName(long workflowRunId, long stepRunId, string name)
        {
            return workflowRunId.ToString() + "_" + stepRunId.ToString() + "_" + name;
        }

        /// <summary>
        /// Mapping-run form, e.g. (7, "sourceReferences") gives "7_sourceReferences".
        /// </summary>
        public static string GetTableName(long mappingRunId, string name)
        {
            return mappingRunId.ToString() + "_" + name;
        }
    }
}
