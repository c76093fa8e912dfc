/*
 * An insert query container: the query type is fixed to Insert, while the caller picks the command
 * type and the absent-values setting, which both reach the XML form.
 */
using System.Data;

namespace JalneBex.ConnectorModel.QueryContainers
{
    public class InsertQueryContainer : CRUDQueryContainer
    {
        public InsertQueryContainer (string query, CommandType commandType, AbsentValuesSource absentValuesSource)
            : base (query, commandType, QueryType.Insert, absentValuesSource)
        {
        }

        /// <summary>
        /// For deserialization only!
        /// </summary>
        public InsertQueryContainer ()
        {
        }
    }
}
