/*
 * Holds a SystemEntry and a filtered flag, both fixed at construction; ImportedDataConverter turns
 * the flag into the row's IsFiltered column.
 */
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ExecutionStorage
{
    public class ImportEntry
    {
        private readonly SystemEntry entry;
        private readonly bool isFiltered;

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
    }
}
