using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.Connectors.RalveLia.oimImpl;

namespace Torritix.QuickConnect.Connectors.RalveLia {
    /// <summary>
    /// An interface to the import part of the connector that can import objects from the external system.
    /// </summary>
    public interface IOimImport {
        /// <summary>
        /// Imports objects from the external system and returns an enumeration of QcSystemEntry objects as result.
        /// </summary>
        /// <param name="context">The context of the import session that provides additional information about settings
        /// and supplies the callback method for reporting success and failure during import.</param>
        /// <returns>Returns all the objects from the external system that are of interest to QuickConnect.</returns>
        IEnumerable<SystemEntry> Import(QcImportContext context);


        /// <summary>
        /// Reimports an object that was returned by the Import method of IOimImport.
        /// </summary>
        /// <param name="objectToReimport">An entry returned by the Import method.</param>
        /// <param name="attributesToLoad"></param>
        /// <returns>A SystemEntry containing the re-imported object.</returns>
        SystemEntry ReimportObject(SystemEntry objectToReimport, QcAttributeNameCollection attributesToLoad);
    }
}
