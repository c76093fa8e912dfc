using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI.DataContexts
{
    /// <summary>
    /// Data context of the mapping pages: two connections and the object type chosen on each side.
    /// </summary>
    public class MappingPairData : SyncDataContext
    {
        private string _sourceObjectType;
        private string _targetObjectType;

        public MappingPairData()
        {
        }

        public MappingPairData(string sourceObjectType, string targetObjectType, Connection sourceConnection, Connection targetConnection)
            : base(sourceConnection, targetConnection)
        {
            _sourceObjectType = sourceObjectType;
            _targetObjectType = targetObjectType;
        }

        public override string SourceObjectType
        {
            get { return _sourceObjectType; }
            protected set { _sourceObjectType = value; Notify("SourceObjectType"); }
        }

        public override string TargetObjectType
        {
            get { return _targetObjectType; }
            protected set { _targetObjectType = value; Notify("TargetObjectType"); }
        }
    }
}
