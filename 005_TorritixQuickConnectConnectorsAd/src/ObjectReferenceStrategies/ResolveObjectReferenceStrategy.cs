using System.Collections.Generic;
using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.AdConnectorBase.ObjectReferenceStrategies
{
    /// <summary>
    /// Resolves the objects that a reference (DN-valued) attribute of an object points to.
    /// </summary>
    public abstract class ResolveObjectReferenceStrategy
    {
        public abstract IEnumerable<SystemEntry> GetResolvedReferences(BindingInfo bindingInfo, SystemEntry rootEntry, string referenceAttributeName, QcAttributeNameCollection attributesToLoad);
    }

    /// <summary>
    /// Changes the values of a reference attribute of an object.
    /// </summary>
    public abstract class UpdateObjectReferenceStrategy
    {
        public abstract void UpdateReferenceAttribute(BindingInfo bindingInfo, SystemEntry rootEntry, string referenceAttributeName, QcAttributeOperation operation, IEnumerable<SystemEntry> references);
    }
}
