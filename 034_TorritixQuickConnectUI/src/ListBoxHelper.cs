using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Helper class to abstract some common logic from Basic list controls.
    /// </summary>
    internal sealed class ListBoxHelper
    {
        /// <summary>
        /// Update focused element according to the current state of the Basic list control.
        /// </summary>
        public static void UpdateFocus(ListBox list)
        {
            // Refreshes the view so the item count and order are current before focus is set.
            if (list.ItemsSource != null)
            {
                CollectionViewSource.GetDefaultView(list.ItemsSource).Refresh();
            }

            // With no selection, focus goes to the first item.
            SetSmartFocus(list.SelectedIndex >= 0 ? list.SelectedIndex : 0, list);
        }

        /// <summary>
        /// Set smart focus to the specified list.
        /// </summary>
        public static void SetSmartFocus(int index, ListBox list)
        {
            if (list.Items.Count > 0)
            {
                int ind = 0;
                if (index >= list.Items.Count)
                {
                    ind = list.Items.Count - 1;
                }
                else
                {
                    ind = index;
                }

                list.SelectedIndex = ind;

                var selectedItem = list.Items[list.SelectedIndex];
                // The container is null when the item has not been generated, for example when
                // virtualized off screen; focus is then skipped.
                var itemContainer = list.ItemContainerGenerator.ContainerFromItem(selectedItem) as ListBoxItem;
                if (itemContainer != null)
                {
                    itemContainer.Focus();
                }
            }
        }

        /// <summary>
        /// Removes the selected items from list control
        /// </summary>
        public static void RemoveSelectedItems<T>(ListBox list, ICollection<T> items)
        {
            // Items are copied first because removing them changes SelectedItems while it is being
            // enumerated.
            IList<object> itemsToRemove = new List<object>();

            foreach (T item in list.SelectedItems)
            {
                itemsToRemove.Add(item);
            }

            if (itemsToRemove.Count > 0)
            {
                // Taken before removal so focus can land near the old position.
                int selectedIndex = list.SelectedIndex;

                foreach (T it in itemsToRemove)
                {
                    items.Remove(it);
                }

                CollectionViewSource.GetDefaultView(items).Refresh();

                SetSmartFocus(selectedIndex, list);
            }
        }
    }
}
