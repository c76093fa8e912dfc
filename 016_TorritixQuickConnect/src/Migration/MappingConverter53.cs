/*
 * Returns the stored mapping unchanged as a successful result, without using the linked types or
 * anchor attributes.
 */
using System;
using System.Collections.Generic;
using NLog;
using System.Linq.Expressions;
using System.Security;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Migration {
    internal class MappingConverter53 : IMappingConverter {
        public Either<string, MappingData> ConvertMappingData(LinkedObjectTypesPair oldLinkedTypes, MappingData oldMappingData, Dictionary<Guid, QcAttributeNameCollection> connectionAnchors)
        {
            // The same instance is returned, so the caller shares it with the source.
            return oldMappingData.ToEither<string, MappingData>();
        }
    }
}
