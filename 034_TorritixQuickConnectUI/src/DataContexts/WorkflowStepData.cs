using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.ConfigurationManagers;

namespace Torritix.QuickConnect.UI.DataContexts
{
    /// <summary>
    /// Data context of the add and edit step pages: the step being built or edited with its source
    /// and target connections. The object types are the step's own.
    /// </summary>
    public class WorkflowStepData : SyncDataContext
    {
        private readonly WorkflowStep _step;

        public WorkflowStepData()
            : this(new WorkflowStep())
        {
        }

        private WorkflowStepData(WorkflowStep step)
        {
            _step = step;
        }

        public WorkflowStepData(WorkflowStep step, Connection sourceConnection, Connection targetConnection)
            : base(sourceConnection, targetConnection)
        {
            _step = step;
        }

        public WorkflowStep Step
        {
            get { return _step; }
        }

        public override string SourceObjectType
        {
            get { return _step.SourceObjectType; }
            protected set { _step.SourceObjectType = value; Notify("SourceObjectType"); }
        }

        public override string TargetObjectType
        {
            get { return _step.TargetObjectType; }
            protected set { _step.TargetObjectType = value; Notify("TargetObjectType"); }
        }

        public override ConnectionData SourceConnectionData
        {
            get { return base.SourceConnectionData; }
            set
            {
                base.SourceConnectionData = value;
                _step.SourceConnectionId = value != null && value.Connection != null ? value.Connection.Id : System.Guid.Empty;
            }
        }

        public override ConnectionData TargetConnectionData
        {
            get { return base.TargetConnectionData; }
            set
            {
                base.TargetConnectionData = value;
                _step.TargetConnectionId = value != null && value.Connection != null ? value.Connection.Id : System.Guid.Empty;
            }
        }

        /// <summary>
        /// Links the two object types (creating the mapping pair when it is new) and records the
        /// pair; false, after telling the user, while a connection or an object type is missing.
        /// </summary>
        public bool ValidateStepMappingPair()
        {
            bool isNew;
            var pair = CreateOrFindLinkedObjectTypesPair(out isNew);
            if (pair == null)
            {
                ConfigurationValidator.ShowUnfilledWarning();
                return false;
            }

            _step.LinkedConnectionsPairId = pair.LinkedConnectionsPairId;
            _step.LinkedObjectTypesPairId = pair.Id;
            return true;
        }
    }
}
