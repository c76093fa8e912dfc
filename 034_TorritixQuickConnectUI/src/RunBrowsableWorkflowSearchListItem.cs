/*
 * Declares three internal search-list contracts: one yields items with views in groups from
 * property descriptors and filters, one opens a channel on a sync history reader and returns its
 * Guid, and one builds a details dialog for a selected item.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;
using System.Windows;
using System.ComponentModel;
using Torritix.QuickConnect.UI.UICommon.Wizard;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.ConfigurationManagers;

namespace Torritix.QuickConnect.UI
{
    internal interface ISearchListItemProvider<TItem>
    {
        /// <summary>
        /// Each element of the sequence is a whole list of items, so results are delivered in
        /// groups.
        /// </summary>
        IEnumerable<IList<IItemWithView<TItem>>> ProvideSearchListItems(
           IList<QcPropertyDescriptor> propertyDescriptors,
           PropertyFilter[] filters);
    }

    internal interface ISearchListChannelCreator
    {
        Guid CreateChannel(IQcSyncHistory syncHistoryReader, PropertyFilter[] filters);
    }

    internal interface IDetailsDialogFactory<TItem>
    {
        System.Windows.Controls.ContentControl CreateDetailsDialog(IItemWithView<TItem> selectedItem);
    }
}
