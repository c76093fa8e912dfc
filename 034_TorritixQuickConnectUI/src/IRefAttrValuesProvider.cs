/*
 * Contract for reading the loaded reference attributes and parent of an entry in a connection
 * given by Guid, and for building the search lists and dialog pages that show reference values, a
 * parent or nested operations.
 */
using System;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UI.UICommon;

namespace Torritix.QuickConnect.UI
{
    public interface IRefAttrValuesProvider
    {
        QcAttributeNameCollection GetLoadedReferenceAttributes(Guid connectionId, SystemEntry forObject);

        SystemEntry GetLoadedParent(Guid connectionId, SystemEntry forObject);

        SearchList CreateReferenceAttributeValuesSearchList(Guid connectionId, SystemEntry entry, string refAttrName);

        /// <summary>
        /// Unlike the entry-based methods, this one starts from an operation, and its Guid names
        /// the target connection.
        /// </summary>
        SearchList CreateReferenceOperationValuesSearchList(Guid targetConnectionId, IOperation rootOperation, string refAttrName);

        DialogPage CreateParentViewDialog(Guid connectionId, SystemEntry parent);

        DialogPage CreateNestedOperationsViewDialog(Guid connectionIdToShowAsTarget, IOperation rootOperation, NestedOperationsDescriptor descriptor);
    }
}
