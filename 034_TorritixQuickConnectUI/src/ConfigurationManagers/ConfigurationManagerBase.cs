using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI.ConfigurationManagers
{
    /// <summary>
    /// Local store of one kind of configuration item, loaded from and saved through the service
    /// client. Changes are announced as a PropertyChanged event named "Changed".
    /// </summary>
    public abstract class ConfigurationManagerBase<T, U> : KeyedCollection<U, T>, IConfigurationManager<T, U>, INotifyPropertyChanged
        where T : IXmlSerializable
    {
        protected readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        protected ConfigurationManagerBase(IQcService client)
        {
            Initialize(client);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected IQcService Client { get; private set; }

        public bool IsInitialized
        {
            get { return Client != null; }
        }

        public void Initialize(IQcService client)
        {
            Client = client;
        }

        public bool TryGetValue(U id, out T item)
        {
            if (Contains(id))
            {
                item = this[id];
                return true;
            }

            item = default(T);
            return false;
        }

        public T GetItemData(U id)
        {
            T item;
            TryGetValue(id, out item);
            return item;
        }

        /// <summary>
        /// Saves the item through the service, then replaces the local copy.
        /// </summary>
        public virtual void SetItemData(T item, bool toNotifyChange = true)
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException("Configuration manager is not initialized.");
            }

            SaveItem(item);

            U key = GetKeyForItem(item);
            if (Contains(key))
            {
                SetItem(IndexOf(this[key]), item);
            }
            else
            {
                Add(item);
            }

            if (toNotifyChange)
            {
                RefreshUI();
            }
        }

        public void SaveItems()
        {
            foreach (T item in this)
            {
                SaveItem(item);
            }
        }

        public abstract void LoadItems();

        public abstract void DeleteItem(U id, bool toNotifyChange = true);

        public abstract void DeleteItem(T item, bool toNotifyChange = true);

        protected abstract void SaveItem(T item);

        protected void RefreshUI()
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs("Changed"));
            }
        }
    }
}
