using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.Connectors.RalveLia.oimImpl;

namespace Torritix.QuickConnect.Connectors.RalveLia {
    /// <summary>
    /// An interface to the export part of the connector that can create, delete, rename, move and update objects in the external system.
    /// </summary>
    public interface IOimExport {
        /// <summary>
        /// Tells the connector to create an object in the target system.
        /// </summary>
        /// <param name="request">Encapsulates all information necessary to create the object inside the target system.</param>
        /// <returns>An instance of QcSystemEntry representing the created object.</returns>
        SystemEntry Create(QcCreateRequest request);

        /// <summary>
        /// Tells the connector to remove an existing object from the target system.
        /// </summary>
        /// <param name="targetObject">The object to remove from the target system. Only valid that the SystemEntry that were returned by IOimImport.Import method will be used with this method</param>
        void Delete(SystemEntry targetObject);

        /// <summary>
        /// Tells the connector to modify the values of attributes for an existing object inside the target system.
        /// </summary>
        /// <param name="targetObject">The existing object inside the target system.</param>
        /// /// <param name="request">Encapsulates all information necessary to modify the attribuets in the object inside the target system.</param>
        /// <returns>A QcSystemEntry instance representing the modified object.</returns>
        SystemEntry Modify(SystemEntry targetObject, QcModifyRequest request);

        /// <summary>
        /// Tells the connector to rename an existing object inside the target system.
        /// </summary>
        /// <param name="targetObject">The object to rename inside the target system.</param>
        /// <param name="request">Encapsulates the required data to perform the rename.</param>
        /// <returns>A QcSystemEntry instance that represents the object after the rename.</returns>
        SystemEntry Rename(SystemEntry targetObject, QcRenameRequest request);

        /// <summary>
        /// Tells the connector to move an existing object inside the target system.
        /// </summary>
        /// <param name="targetObject">The object to move inside the target system.</param>
        /// <param name="request">Encapsulates the required data to perform the move.</param>
        /// <returns>A QcSystemEntry instance that represents the object after the move.</returns>
        SystemEntry Move(SystemEntry targetObject, QcMoveRequest request);
    }
}
