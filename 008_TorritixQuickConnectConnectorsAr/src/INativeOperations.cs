using System.DirectoryServices;
using Torritix.QuickConnect.AdsiHelpers;


namespace Torritix.QuickConnect.Connectors.ArsConnector
{
    internal interface INativeOperations
    {
        IAdsiProviderEntry CreateAdsiProviderEntry(BindingInfo bindingInfo, string dn);

        IAdsiSearcher CreateAdsiSearcher(IAdsiProviderEntry entry, string filter, string[] propertiesToLoad, SearchScope searchScope);

        string GetSchemaConfigurationNamingContext(BindingInfo bindingInfo);

    }
}
