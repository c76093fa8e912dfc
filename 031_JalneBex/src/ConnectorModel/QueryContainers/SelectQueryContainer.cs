/*
 * A select query container built directly on the base query container, so it carries no
 * absent-values setting and does not use the CRUD XML form.
 */
using System.Data;

namespace JalneBex.ConnectorModel.QueryContainers
{
    public class SelectQueryContainer : QueryContainer
    {
        public SelectQueryContainer (string query, CommandType commandType)
            : base (query, commandType, QueryType.Select)
        {
        }

        /// <summary>
        /// For deserialization only!
        /// </summary>
        public SelectQueryContainer ()
        {
        }
    }
}
