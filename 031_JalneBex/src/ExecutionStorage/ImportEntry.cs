/*
 * An immutable pair of a system entry and whether it was filtered, which the import converter
 * turns into one table row.
 */
using JalneBex.ConnectorModel;

namespace JalneBex.ExecutionStorage
{
    public class ImportEntry
    {
        public ImportEntry(SystemEntry entry, bool isFiltered)
        {
            this.entry = entry;
            this.isFiltered = isFiltered;
        }

        public SystemEntry Entry
        {
            get { return entry; }
        }

        public bool IsFiltered
        {
            get { return isFiltered; }
        }

        private readonly SystemEntry entry;
        private readonly bool isFiltered;
    }
}
