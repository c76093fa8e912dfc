using System.Collections;


namespace Torritix.QuickConnect.Connectors.ArsConnector
{
    internal interface IAdsiSearchResult
    {
        ICollection GetPropertyValues(string propertyName);

        // returns whether the specified property is in the property cache, does not indicate whethe the property
        // has a non-null value
        bool ContainsProperty(string propertyName);
    }
}
