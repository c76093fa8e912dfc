using System;
using System.Collections;
using Interop.ActiveDs;


namespace Torritix.QuickConnect.Connectors.ArsConnector
{
    internal interface IAdsiProviderEntry : IDisposable
    {
        void RefreshCache(string[] propertyNames);

        bool ContainsProperty(string propertyName);

        ICollection GetPropertyValue(string propertyName);

        void SetPropertyValues(string name, ICollection values);

        void SetPropertyValues(string name, object[] values, ADS_PROPERTY_OPERATION_ENUM operation);

        void CommitChanges();
    }
}
