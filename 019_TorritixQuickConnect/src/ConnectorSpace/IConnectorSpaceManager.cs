/*
 * Declares how connector spaces are obtained per connection Guid, optionally created when absent,
 * and how existing ones are listed or removed.
 */
namespace Torritix.QuickConnect.ConnectorSpace
{
    using System;
    using System.Collections.Generic;

    public interface IConnectorSpaceManager
    {
        IConnectorSpace GetConnectorSpace(Guid connectionId, bool createIfNotExists);

        IEnumerable<IConnectorSpace> EnumerateExistingConnectorSpaces();

        void RemoveConnectorSpace(Guid connectionId);
    }
}
