using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.ConfigurationManagers;

namespace Torritix.QuickConnect.UI.DataContexts
{
    /// <summary>
    /// Data context of the password sync rule pages: the rule with its source and target
    /// connections. The object types are the rule's own.
    /// </summary>
    public class PwdSyncRuleData : SyncDataContext
    {
        private readonly PasswordSynchronizationRule _rule;

        public PwdSyncRuleData()
        {
            _rule = new PasswordSynchronizationRule();
        }

        public PwdSyncRuleData(PasswordSynchronizationRule rule, Connection sourceConnection, Connection targetConnection)
            : base(sourceConnection, targetConnection)
        {
            _rule = rule;
        }

        public PasswordSynchronizationRule PasswordSyncRule
        {
            get { return _rule; }
        }

        public override string SourceObjectType
        {
            get { return _rule.SourceObjectType; }
            protected set { _rule.SourceObjectType = value; Notify("SourceObjectType"); }
        }

        public override string TargetObjectType
        {
            get { return _rule.TargetObjectType; }
            protected set { _rule.TargetObjectType = value; Notify("TargetObjectType"); }
        }

        public override ConnectionData SourceConnectionData
        {
            get { return base.SourceConnectionData; }
            set
            {
                base.SourceConnectionData = value;
                _rule.SourceConnectionId = value != null && value.Connection != null ? value.Connection.Id : System.Guid.Empty;
            }
        }

        public override ConnectionData TargetConnectionData
        {
            get { return base.TargetConnectionData; }
            set
            {
                base.TargetConnectionData = value;
                _rule.TargetConnectionId = value != null && value.Connection != null ? value.Connection.Id : System.Guid.Empty;
            }
        }

        /// <summary>
        /// Links the two object types (creating the mapping pair when it is new) and records the
        /// pair; false, after telling the user, while a connection or an object type is missing.
        /// </summary>
        public bool ValidatePwdSyncRuleMappingPair()
        {
            bool isNew;
            var pair = CreateOrFindLinkedObjectTypesPair(out isNew);
            if (pair == null)
            {
                ConfigurationValidator.ShowUnfilledWarning();
                return false;
            }

            _rule.LinkedConnectionsPairId = pair.LinkedConnectionsPairId;
            _rule.LinkedObjectTypesPairId = pair.Id;
            return true;
        }
    }
}
