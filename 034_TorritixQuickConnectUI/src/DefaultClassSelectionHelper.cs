using System.Linq;
using Torritix.QuickConnect.UI.DataContexts;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Picks the object class to preselect when a connection is chosen.
    /// </summary>
    public static class DefaultClassSelectionHelper
    {
        /// <summary>
        /// The connection's class named like the class chosen before, else like the other side's
        /// class, else its first class; null when the connection has no schema.
        /// </summary>
        public static ClassSchemaDefinition GetDefaultClassSchema(ConnectionData connectionData, ClassSchemaDefinition previousClass, ClassSchemaDefinition otherSideClass)
        {
            var classes = connectionData == null ? null : connectionData.ConnectorSchemaClasses;
            if (classes == null || classes.Count == 0)
            {
                return null;
            }

            ClassSchemaDefinition result;
            if (previousClass != null && classes.TryGetValue(previousClass.Name, out result))
            {
                return result;
            }

            if (otherSideClass != null && classes.TryGetValue(otherSideClass.Name, out result))
            {
                return result;
            }

            return classes.First();
        }
    }
}
