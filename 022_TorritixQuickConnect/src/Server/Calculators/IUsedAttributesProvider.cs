/*
 * Extends the schema provider with the attribute names to load for a given object type.
 */
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.Calculators
{
    public interface IUsedAttributesProvider : ISchemaProvider
    {
        QcAttributeNameCollection GetAttributesToLoad(string objectType);
    }
}
