/*
 * A delete query container whose absent-values setting is fixed to Undefined; the parameterless
 * constructor lets XML reading create it before ReadXml fills it.
 */
using System.Data;

namespace JalneBex.ConnectorModel.QueryContainers
{
    public class DeleteQueryContainer : CRUDQueryContainer
    {
        public DeleteQueryContainer (string query, CommandType commandType)
            : base (query, commandType, QueryType.Delete, AbsentValuesSource.Undefined)
        {
        }


        /// <summary>
        /// For deserialization only!
        /// </summary>
        public DeleteQueryContainer ()
        {
        }
    }
}
