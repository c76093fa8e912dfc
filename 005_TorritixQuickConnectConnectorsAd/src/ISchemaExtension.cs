using System.Collections.Generic;

namespace Torritix.QuickConnect.Connectors.AdConnectorBase
{
    /// <summary>
    /// Adds attributes to the classes the directory schema reports (see <see cref="SchemaExtension"/>).
    /// </summary>
    public interface ISchemaExtension
    {
        IEnumerable<string> GetExtendedAttributes(string forClass);
    }
}
