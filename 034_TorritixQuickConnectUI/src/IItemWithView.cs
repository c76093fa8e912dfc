/*
 * Pairs a source item with its property view collection and reads a value through a property
 * descriptor.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.UI
{
    public interface IItemWithView<TItem>
    {
        QcPropertyViewCollection ItemView { get; }
        TItem SourceItem { get; }

        object GetValue(QcPropertyDescriptor descr);
    }
}
