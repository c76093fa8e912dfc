using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.AdConnectorBase.ObjectCreationStrategies
{
    /// <summary>
    /// Creates a directory object of the given type under a parent location, returning the new
    /// entry as a SystemEntry.
    /// </summary>
    public interface IObjectCreationStrategy
    {
        SystemEntry CreateObject(BindingInfo bindingInfo, string objectType, string parentPath, string name, QcAttributeCollection attributes, string namingAttribute, QcAttributeNameCollection attributesToLoad);
    }
}
