using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.AdsiConnector.MoveObjectStrategies
{
    /// <summary>
    /// Moves an object under a new parent and/or gives it a new name (the value of its RDN).
    /// </summary>
    public interface IMoveObjectStrategy
    {
        SystemEntry MoveObject(BindingInfo bindingInfo, SystemEntry targetObject, string newParentPath, string newName, QcAttributeNameCollection attributesToLoad);
    }
}
