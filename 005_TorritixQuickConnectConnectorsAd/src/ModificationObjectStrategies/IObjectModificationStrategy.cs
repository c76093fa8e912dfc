using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.AdConnectorBase.ModificationObjectStrategies
{
    /// <summary>
    /// Applies attribute modifications to an existing object.
    /// </summary>
    public interface IObjectModificationStrategy
    {
        SystemEntry ModifyObject(BindingInfo bindingInfo, SystemEntry targetObject, QcAttributeModificationCollection attributes, QcAttributeNameCollection attributesToLoad);
    }
}
