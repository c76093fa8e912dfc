/*
 * Exposes schema discovery: all class definitions, and the attribute definitions for one named
 * object class.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.RalveLia {
    public interface IOimSchema {
        IEnumerable<ClassSchemaDefinition> GetClasses();
        IEnumerable<AttributeSchemaDefinition> GetAttributes(string objectClass);
    }
}
