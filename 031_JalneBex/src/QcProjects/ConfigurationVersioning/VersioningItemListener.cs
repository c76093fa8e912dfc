/*
 * Binds one item's VersionChanged event to a callback that receives the item type given at
 * construction, so a single callback can tell which item changed; the subscription made in the
 * constructor means the item's event keeps this listener reachable.
 */
namespace JalneBex.QcProjects.ConfigurationVersioning
{
    using System;

    internal class VersioningItemListener
    {
        #region Public properties

        public VersioningItemType ItemType { get; private set; }
        #endregion

        #region Private fields

        private Action<VersioningItemType> onChangedAction;

        #endregion Private fields

        #region Constructors

        public VersioningItemListener(VersioningItemType itemType, IVersioningItem item, Action<VersioningItemType> onChangedAction)
        {
            this.ItemType = itemType;
            this.onChangedAction = onChangedAction;

            item.VersionChanged += this.OnVersionChanged;
        }

        #endregion

        #region Private methods

        private void OnVersionChanged()
        {
            // A null callback makes version changes a no-op.
            if (this.onChangedAction != null)
            {
                this.onChangedAction(this.ItemType);
            }
        }

        #endregion Private methods
    }
}
