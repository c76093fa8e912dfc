using System.Collections.Generic;


namespace Torritix.QuickConnect.Connectors.ArsConnector
{
    internal interface ISchemaReader
    {
        IList<ArsAttributeSchemaDefinition> GetAttributes();

        IList<ArsAttributeSchemaDefinition> GetLinkAttributes();

    }
}
