/*
 * Declares the contract for linked connection pairs: list all, fetch or delete one by Guid, and
 * save a whole pair object.
 */
namespace Torritix.QuickConnect.ConfigurationManagers
{
    using System;
    using Torritix.QuickConnect.ServiceModel.Internal;

    public interface ILinkedConnectionsPairConfigManager
    {
        LinkedConnectionsPair[] EnumerateLinkedConnectionsPairs();

        LinkedConnectionsPair GetLinkedConnectionsPairById(Guid id);

        void DeleteLinkedConnectionsPair(Guid id);

        void SaveLinkedConnectionsPair(LinkedConnectionsPair mappingConfig);
    }
}
