/*
 * An update query container: the query type is fixed to Update, while the command type and the
 * absent-values setting come from the caller and are serialized with it.
 */
using System.Data;

namespace JalneBex.ConnectorModel.QueryContainers
{
    public class UpdateQueryContainer : CRUDQueryContainer
    {
        public UpdateQueryContainer (string query, CommandType commandType, AbsentValuesSource absentValuesSource)
            : base (query, commandType, QueryType.Update, absentValuesSource)
        {
        }


        /// <summary>
        /// For deserialization only!
        /// </summary>
        public UpdateQueryContainer ()
        {
        }
    }
}
