/*
 * Declares the mapping storage of one linked connections pair, with a sub-storage per linked
 * object types pair.
 */
using System;
using System.Collections.Generic;
using JalneBex.Common.Configuration;
using JalneBex.ConnectorModel;

namespace JalneBex.MappingStorage
{
    public interface IMappingStorage
    {
        Guid LinkedConnectionsPairId { get; }

        IMappingSubStorage GetSubStorage(Guid linkedObjectTypesPairId);

        IEnumerable<IMappingSubStorage> GetAllNotEmptySubstorages();
    }
}
