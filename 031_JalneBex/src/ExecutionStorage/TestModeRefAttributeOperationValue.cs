/*
 * Extends RefAttributeOperationValueBase with one serialized root operation id. As elsewhere here,
 * the private field carries [DataMember], so serialization does not go through the property.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using JalneBex.Common.Operations;
using JalneBex.SyncHistory;

namespace JalneBex.ExecutionStorage
{
    [DataContract]
    public class TestModeRefAttributeOperationValue : RefAttributeOperationValueBase, IRefAttributeOperationValue
    {
        #region - Private Fields -

        [DataMember] private int rootOperationId;

        #endregion


        #region - Public Properties -

        public int RootOperationId
        {
            get { return rootOperationId; }
            set { rootOperationId = value; }
        }

        #endregion
    }
}
