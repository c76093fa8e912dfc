using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.QuickConnect.Migration
{
    /// <summary>
    /// Migrates 5.0 Mapping to 5.2 Mapping Storage data.
    /// </summary>
    internal interface IMappingConverter
    {
        /// <summary>
        /// Converts 5.0 mapping (pair of 5.0 mapping and connection anchors) to 5.2 Mapping Storage <see cref="MappingData"/>.
        /// </summary>
        /// <param name="oldLinkedTypes">
        /// The 5.0 linked object types pair.
        /// </param>
        /// <param name="oldMappingData">
        /// The old mapping data.
        /// </param>
        /// <param name="connectionAnchors">
        /// The dictionary that maps <see cref="Guid"/> to the collection of anchor fields for the particular connection.
        /// I.e. Guid value is the 5.0 connection ID while <see cref="QcAttributeNameCollection"/> object contains anchors.
        /// </param>
        Either<string, MappingData> ConvertMappingData(LinkedObjectTypesPair oldLinkedTypes, 
                              MappingData oldMappingData, 
                              Dictionary<Guid, QcAttributeNameCollection> connectionAnchors);
    }
}
