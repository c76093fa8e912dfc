using System;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Represents mapping settings between 2 QC connectors via a third connector.
    /// </summary>
    public class QcSharedMappingSettings : IQcSharedMappingSettings
    {
        private QcMappingPair mappingPair;
        private QcMappingPair sharedMappingPair;
        private SharedMappingSettings settings;

        /// <summary>
        /// Constructs a QcSharedMappingSettings object internally only.
        /// </summary>
        /// <param name="mappingPair">The mapping pair object that joins two QC connections together.</param>
        /// <param name="sharedMappingPair">The mapping pair object that joins one of the QC connections to the shared QC connection.</param>
        internal QcSharedMappingSettings(QcMappingPair mappingPair, QcMappingPair sharedMappingPair)
            : this(mappingPair, sharedMappingPair, new SharedMappingSettings(mappingPair.LinkedObjectTypesPair))
        {
            // This runs after the chained constructor, so the settings built from mappingPair get
            // their shared identifiers filled in from the shared pair.
            this.settings.SharedLinkedConnectionsPairId = sharedMappingPair.LinkedObjectTypesPair.LinkedConnectionsPairId;
            this.settings.SharedLinkedObjectTypesPairId = sharedMappingPair.LinkedObjectTypesPair.Id;
        }

        /// <summary>
        /// Constructs a QcSharedMappingSettings object internally only.
        /// </summary>
        /// <param name="mappingPair">The mapping pair object that joins two QC connections together.</param>
        /// <param name="sharedMappingPair">The mapping pair object that joins one of the QC connections to the shared QC connection.</param>
        /// <param name="settings">The existing shared mapping settings object to use in constructing the new object.</param>
        internal QcSharedMappingSettings(QcMappingPair mappingPair, QcMappingPair sharedMappingPair, SharedMappingSettings settings)
        {
            // Both pairs and the settings object are held by reference, and the settings object is
            // not copied.
            this.mappingPair = mappingPair;
            this.sharedMappingPair = sharedMappingPair;
            this.settings = settings;
        }

        /// <summary>
        /// The mapping pair object that joins two QC connections together.
        /// </summary>
        public QcMappingPair MappingPair
        {
            get
            {
                return this.mappingPair;
            }
        }

        /// <summary>
        /// The mapping pair object that joins two QC connections together.
        /// </summary>
        IQcMappingPair IQcSharedMappingSettings.MappingPair
        {
            // The explicit interface member returns the same object as the public property,
            // widened to IQcMappingPair.
            get
            {
                return this.MappingPair;
            }
        }

        /// <summary>
        /// The mapping pair object that joins one of the QC connections to the shared QC connection.
        /// </summary>
        public QcMappingPair SharedMappingPair
        {
            get
            {
                return this.sharedMappingPair;
            }
        }

        /// <summary>
        /// The mapping pair object that joins one of the QC connections to the shared QC connection.
        /// </summary>
        IQcMappingPair IQcSharedMappingSettings.SharedMappingPair
        {
            get
            {
                return this.SharedMappingPair;
            }
        }

        /// <summary>
        /// Gets the associated connection within the shared mapping to the connection specified.
        /// </summary>
        /// <param name="connectionId">ID of one of the connections within the mapping specified by the MappingPair property.</param>
        /// <returns>ID of the associated shared connection, that was specified in the linkedObjectTypesPair used to create this object.</returns>
        /// <exception cref="System.InvalidOperationException">When the connectionId doesn't refer to one of the two mapped connections.</exception>
        public Guid GetAssociatedConnection(Guid connectionId)
        {
            // The first connection of the mapping pair maps to SharedConnection1Id and the second
            // to SharedConnection2Id. The same ordering is used by SetAssociatedConnection.
            if (connectionId == this.mappingPair.LinkedObjectTypesPair.Connection1Id)
            {
                return this.settings.SharedConnection1Id;
            }
            else if (connectionId == this.mappingPair.LinkedObjectTypesPair.Connection2Id)
            {
                return this.settings.SharedConnection2Id;
            }

            // This is reached only when connectionId matches neither connection of the mapping
            // pair.
            throw new System.InvalidOperationException("Invalid connection specified in the connectionId parameter of the GetAssociatedConnection method.");
        }

        /// <summary>
        /// Gets the associated connection within the shared mapping to the connection specified.
        /// </summary>
        /// <param name="connectionId">ID of one of the connections within the mapping specified by the MappingPair property.</param>
        /// <param name="sharedConnectionId">ID of one of the connections within the shared mapping specified by the SharedMappingPair property.</param>
        /// <exception cref="System.InvalidOperationException">When the connectionId or the sharedConnectionId don't refer to one of the two mapped connections.</exception>
        /// <exception cref="System.InvalidOperationException">When the sharedConnectionId doesn't refer to one of the two shared mapped connections.</exception>
        public void SetAssociatedConnection(Guid connectionId, Guid sharedConnectionId)
        {
            // The shared connection is checked first, so an invalid sharedConnectionId throws
            // before any setting changes, even if connectionId is also invalid.
            if (sharedConnectionId != this.sharedMappingPair.LinkedObjectTypesPair.Connection1Id &&
                sharedConnectionId != this.sharedMappingPair.LinkedObjectTypesPair.Connection2Id)
            {
                throw new System.InvalidOperationException("Invalid connection specified in the sharedConnectionId parameter of the SetAssociatedConnection method.");
            }
            
            // If the two connection IDs of the pair were equal, only SharedConnection1Id could
            // ever be set.
            if (connectionId == this.mappingPair.LinkedObjectTypesPair.Connection1Id)
            {
                this.settings.SharedConnection1Id = sharedConnectionId;
            }
            else if (connectionId == this.mappingPair.LinkedObjectTypesPair.Connection2Id)
            {
                this.settings.SharedConnection2Id = sharedConnectionId;
            }
            else
            {
                // Nothing has been written when this throws, so the settings stay unchanged.
                throw new System.InvalidOperationException("Invalid connection specified in the connectionId parameter of the SetAssociatedConnection method.");
            }
        }

        /// <summary>
        /// Internally updatable SharedMappingSettings object for use internally by the QC product.
        /// </summary>
        internal SharedMappingSettings Settings
        {
            // Callers get the live settings object, so changes made through it show in
            // GetAssociatedConnection.
            get
            {
                return this.settings;
            }
        }
    }
}
