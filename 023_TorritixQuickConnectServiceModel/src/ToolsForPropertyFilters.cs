using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Turns an entry filter into the property filters the sync history and connector space
    /// query with: one per property set (Name, Path, ParentPath, named as a SystemEntry writes
    /// them) and one per attribute condition.
    /// </summary>
    public static class ToolsForPropertyFilters
    {
        public static PropertyFilter[] GetPropertyFilters(QcEntryFilter filter)
        {
            var result = new List<PropertyFilter>();
            if (filter == null)
            {
                return result.ToArray();
            }

            AddPropertyFilter(result, "Name", filter.Name);
            AddPropertyFilter(result, "Path", filter.Path);
            AddPropertyFilter(result, "ParentPath", filter.ParentPath);
            foreach (string attributeName in filter.AttributesForFilteringNames)
            {
                result.Add(new PropertyFilter(new QcAttributePropertyDescriptor(attributeName), filter[attributeName]));
            }

            return result.ToArray();
        }

        private static void AddPropertyFilter(List<PropertyFilter> filters, string propertyName, string value)
        {
            if (value != null)
            {
                filters.Add(new PropertyFilter(new QcPropertyPropertyDescriptor(propertyName), value));
            }
        }
    }
}
