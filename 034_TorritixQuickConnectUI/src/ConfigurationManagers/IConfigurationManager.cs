/*
 * Declares the contract for a set of XML-serializable items keyed by a U identifier: initializing
 * it with a service client, loading and saving all items, and reading, setting or deleting one,
 * with optional change notification.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI.ConfigurationManagers
{
    public interface IConfigurationManager<T, U> : IEnumerable<T> where T : IXmlSerializable
    {
        bool IsInitialized { get; }

        void SaveItems();
        void LoadItems();
        T GetItemData(U Id);
        void SetItemData(T Item, bool toNotifyChange = true);
        void Initialize(IQcService Client);
        void DeleteItem(U Id, bool toNotifyChange = true);
        void DeleteItem(T Item, bool toNotifyChange = true);
    }
}
