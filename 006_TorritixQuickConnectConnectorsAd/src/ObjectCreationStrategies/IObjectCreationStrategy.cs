/*
 * Declares a single interchangeable operation that takes binding details, an object type, parent
 * path, name, attribute values, a naming attribute and attributes to load, and returns a
 * SystemEntry.
 */
using System.DirectoryServices;

using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.UnifiedConnectorModel;
using NLog;


namespace Torritix.QuickConnect.Connectors.AdsiConnector.ObjectCreationStrategies
{
    public interface IObjectCreationStrategy
    {
        SystemEntry CreateObject(BindingInfo bindingInfo, string objectType, string parentPath, string name, QcAttributeCollection attributes, string namingAttribute, QcAttributeNameCollection attributesToLoad);
    }

}
