using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Torritix.QuickConnect.UI.UICommon.MVVMCommon
{
    /// <summary>
    /// Keyed collection (key taken from each item by the given function) that reports its changes
    /// to bindings.
    /// </summary>
    public class ObservableKeyedCollection<TKey, TItem> : KeyedCollection<TKey, TItem>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly Func<TItem, TKey> _getKey;

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableKeyedCollection(Func<TItem, TKey> getKey)
        {
            if (getKey == null)
            {
                throw new ArgumentNullException("getKey");
            }
            _getKey = getKey;
        }

        protected override TKey GetKeyForItem(TItem item)
        {
            return _getKey(item);
        }

        protected override void InsertItem(int index, TItem item)
        {
            base.InsertItem(index, item);
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index), true);
        }

        protected override void SetItem(int index, TItem item)
        {
            TItem old = Items[index];
            base.SetItem(index, item);
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, old, index), false);
        }

        protected override void RemoveItem(int index)
        {
            TItem old = Items[index];
            base.RemoveItem(index);
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, old, index), true);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset), true);
        }

        private void OnChanged(NotifyCollectionChangedEventArgs args, bool countChanged)
        {
            if (PropertyChanged != null)
            {
                if (countChanged)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Count"));
                }
                PropertyChanged(this, new PropertyChangedEventArgs("Item[]"));
            }
            if (CollectionChanged != null)
            {
                CollectionChanged(this, args);
            }
        }
    }
}
