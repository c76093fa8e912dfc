/*
 * Declares the contract for connection configurations: list all, list those matching a name filter
 * string, fetch or delete one by Guid, and save one.
 */
namespace Torritix.QuickConnect.ConfigurationManagers
{
    using System;
    using Torritix.QuickConnect.ServiceModel.Internal;

    public interface IConnectionConfigManager
    {
        Connection[] EnumerateConnections();

        Connection[] GetConnectionsByNameFilter(string nameFilter);

        Connection GetConnectionById(Guid id);

        void SaveConnection(Connection connection);

        void DeleteConnection(Guid id);
    }
}
