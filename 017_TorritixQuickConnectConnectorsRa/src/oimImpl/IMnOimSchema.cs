/*
 * Declares table schema lookups: primary-key column definitions for a table or for a foreign-key
 * column, and nested-table details by table name.
 */
using System.Collections.Generic;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl {
    public interface IMnOimSchema {
        List<AeColumnDef> GetPKsForTable(string table);
        List<AeColumnDef> GetPKsForFK(AeColumnDef fk);
        bool TryGetNestedTable(string table, out string nestedTableName, out List<string> nestedTableAttributes);
    }
}
