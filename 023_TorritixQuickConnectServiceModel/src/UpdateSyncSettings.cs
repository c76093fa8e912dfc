namespace Torritix.QuickConnect.ServiceModel
{
    using UnifiedConnectorModel;
}
