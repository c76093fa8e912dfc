using System;
using System.Collections.Generic;

namespace JalneBex.ConnectorSpace
{
    /// <summary>
    /// Hands out one connector space per connection ID, so the same ID always names the same store
    /// of imported objects.
    /// </summary>
    public interface IConnectorSpaceManager
    {
        /// <summary>
        /// Gets the existing connector space with given ID or creates new one.
        /// </summary>
        /// <param name="createIfNotExists">If true, creates new connector space otherwise null.</param>
        IConnectorSpace GetConnectorSpace(Guid connectionId, bool createIfNotExists);

        /// <summary>
        /// Lists only spaces already created; it does not create any.
        /// </summary>
        IEnumerable<IConnectorSpace> EnumerateExistingConnectorSpaces();

        /// <summary>
        /// Drops the space for the given connection ID and every object it holds.
        /// </summary>
        void RemoveConnectorSpace(Guid connectionId);
    }
}
