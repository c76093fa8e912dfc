using System;
using System.Collections.Generic;

namespace Torritix.QuickConnect.ExecutionStorage
{
    /// <summary>
    /// Defines object that able to import data. It could perform imports for multiple importers
    /// </summary>
    public interface IImporter
    {
        /// <summary>
        /// Imports entries
        /// </summary>
        /// <param name="entries"></param>
        void ImportEntries(IEnumerable<ImportEntry> entries);

        /// <summary>
        /// This event raised on every imported entry
        /// </summary>
        event EventHandler EntryImported;

        /// <summary>
        /// This event raised on every imported entry and has info about this entry data (anchor and object type)
        /// </summary>
        event EventHandler EntryImportedWithInfo;

        /// <summary>
        /// Context (cookie, scope, attributes, object type filter) that the import reads the connector with
        /// </summary>
        Torritix.QuickConnect.ConnectorSpace.ImportedDataContext ImportedDataContext { get; }
    }
}
