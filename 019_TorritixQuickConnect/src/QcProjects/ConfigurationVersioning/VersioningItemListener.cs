/*
 * Forwards an item's VersionChanged event to a callback and adds the item type, so one callback
 * can serve several items. It subscribes in the constructor and never unsubscribes, so the item
 * keeps the listener reachable.
 */
using System;

namespace Torritix.QuickConnect.QcProjects.ConfigurationVersioning
{
    internal class VersioningItemListener
    {
        public VersioningItemType ItemType { get; private set; }
        private Action<VersioningItemType> onChangedAction;

        public VersioningItemListener(VersioningItemType itemType, IVersioningItem item, Action<VersioningItemType> onChangedAction)
        {
            ItemType = itemType;
            this.onChangedAction = onChangedAction;
            item.VersionChanged += OnVersionChanged;
        }

        private void OnVersionChanged()
        {
            var handler = onChangedAction;

            if (handler != null)
            {
                handler(ItemType);
            }
        }
    }
}
