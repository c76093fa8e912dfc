/*
 * Wraps one workflow step configuration record and exposes its settings as properties that read
 * and write that record directly. The connection properties resolve their ids through the service
 * client on every read and fail when no connection is found. The three limit properties share one
 * threshold options block. The error limit has its own flag and count. The two synchronized-object
 * limits share a single flag and count, told apart only by the threshold type, so setting one
 * replaces the other. RunWithObject passes a single source entry to the service client along with
 * this step's workflow and step ids.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel
{
    public abstract class QcWorkflowStep : IQcWorkflowStep
    {
        /// <summary>
        /// Setters assign through this reference rather than to a copy, so changes show up wherever
        /// the same config object is held.
        /// </summary>
        private readonly WorkflowStep workflowStepConfig;
        /// <summary>
        /// Supplies the client for connection lookups and step runs, and is handed on to every
        /// connection wrapper created here.
        /// </summary>
        private readonly QcService qcService;

        internal QcWorkflowStep(QcService qcService, WorkflowStep workflowStepConfig)
        {
            this.qcService = qcService;
            this.workflowStepConfig = workflowStepConfig;
        }

        public string Name
        {
            get { return workflowStepConfig.Name; }
            set { workflowStepConfig.Name = value; }
        }

        public Guid Id
        {
            get { return workflowStepConfig.Id; }
        }

        public int IndexInWorkflow
        {
            get { return workflowStepConfig.OrderInWorkflow; }
        }

        public Guid WorkflowId
        {
            get { return workflowStepConfig.WorkflowId; }
        }

        public QcConnection SourceConnection
        {
            get
            {
                // There is no caching, so each read makes a fresh lookup and returns a new
                // wrapper. After SourceConnectionId is changed, the next read resolves the new id.
                Connection connection = this.qcService.QcServiceClient.GetConnectionById(this.workflowStepConfig.SourceConnectionId);
                if (connection == null)
                {
                    // A missing connection raises an exception instead of returning null, so
                    // callers never get a null wrapper from this getter.
                    throw new InvalidOperationException();
                }
                return new ApiQcConnection(this.qcService, connection);
            }
        }
        /// <summary>
        /// The explicit interface member gives the same result as the public property, typed as the
        /// interface.
        /// </summary>
        IQcConnection IQcWorkflowStep.SourceConnection
        {
            get { return this.SourceConnection; }
        }

        public QcConnection TargetConnection
        {
            get
            {
                Connection connection = this.qcService.QcServiceClient.GetConnectionById(this.workflowStepConfig.TargetConnectionId);
                if (connection == null)
                {
                    throw new InvalidOperationException();
                }
                return new ApiQcConnection(this.qcService, connection);
            }
        }
        IQcConnection IQcWorkflowStep.TargetConnection
        {
            get { return this.TargetConnection; }
        }

        public Guid SourceConnectionId
        {
            get { return this.workflowStepConfig.SourceConnectionId; }
            set { this.workflowStepConfig.SourceConnectionId = value; }
        }

        public Guid TargetConnectionId
        {
            get { return this.workflowStepConfig.TargetConnectionId; }
            set { this.workflowStepConfig.TargetConnectionId = value; }
        }

        public string SourceObjectType
        {
            get { return workflowStepConfig.SourceObjectType; }
            set { workflowStepConfig.SourceObjectType = value; }
        }

        public string TargetObjectType
        {
            get { return workflowStepConfig.TargetObjectType; }
            set { workflowStepConfig.TargetObjectType = value; }
        }

        public bool RunBySchedule
        {
            get { return workflowStepConfig.RunByScheduler; }
            set { workflowStepConfig.RunByScheduler = value; }
        }

        public WorkflowStepExtensionHandlers ExtensionHandlers
        {
            get { return workflowStepConfig.ExtensionHandlers; }
        }

        public bool SourceDeltaProcessing
        {
            get { return this.workflowStepConfig.SourceDeltaImportOptions.UseDeltaImport; }
            set { this.workflowStepConfig.SourceDeltaImportOptions.UseDeltaImport = value; }
        }

        public bool TargetDeltaProcessing
        {
            get { return this.workflowStepConfig.TargetDeltaImportOptions.UseDeltaImport; }
            set { this.workflowStepConfig.TargetDeltaImportOptions.UseDeltaImport = value; }
        }

        /// <summary>
        /// A result of 0 means no error limit. Whenever StopOnError is false this returns 0,
        /// whatever count is stored.
        /// </summary>
        public int ErrorsLimit
        {
            get
            {
                return this.workflowStepConfig.StepThresholdOptions.StopOnError ?
                    this.workflowStepConfig.StepThresholdOptions.ErrorCount : 0;
            }
            set
            {
                // Any non-positive value, for example -5, clears the flag and resets the count to
                // 0, so reading it back gives 0.
                if (value <= 0)
                {
                    this.workflowStepConfig.StepThresholdOptions.StopOnError = false;
                    this.workflowStepConfig.StepThresholdOptions.ErrorCount = 0;
                }
                else
                {
                    this.workflowStepConfig.StepThresholdOptions.StopOnError = true;
                    this.workflowStepConfig.StepThresholdOptions.ErrorCount = value;
                }
            }
        }

        public int SynchronizedObjectsLimit
        {
            get
            {
                // This returns a value only when the shared flag is set and the type is
                // NumberOfOperations. For example, after SynchronizedObjectsPercentLimit = 20,
                // this returns 0 while the percent getter returns 20.
                return this.workflowStepConfig.StepThresholdOptions.StopOnThreshold
                    && this.workflowStepConfig.StepThresholdOptions.Type == ThresholdType.NumberOfOperations ?
                    this.workflowStepConfig.StepThresholdOptions.ThresholdCount : 0;
            }
            set
            {
                // StopOnThreshold is shared, so setting 0 here also turns off a percent limit set
                // earlier.
                if (value <= 0)
                {
                    this.workflowStepConfig.StepThresholdOptions.StopOnThreshold = false;
                    this.workflowStepConfig.StepThresholdOptions.ThresholdCount = 0;
                }
                else
                {
                    this.workflowStepConfig.StepThresholdOptions.StopOnThreshold = true;
                    // The type switch reuses the same ThresholdCount, so this overwrites any
                    // percent limit.
                    this.workflowStepConfig.StepThresholdOptions.Type = ThresholdType.NumberOfOperations;
                    this.workflowStepConfig.StepThresholdOptions.ThresholdCount = value;
                }
            }
        }

        public int SynchronizedObjectsPercentLimit
        {
            get
            {
                // The flag and count are shared with SynchronizedObjectsLimit and are told apart
                // only by Type being PercentOfScope.
                return workflowStepConfig.StepThresholdOptions.StopOnThreshold
                    && workflowStepConfig.StepThresholdOptions.Type == ThresholdType.PercentOfScope ?
                    this.workflowStepConfig.StepThresholdOptions.ThresholdCount : 0;
            }
            set
            {
                // Values above zero are stored as given with no upper bound, so 150 is kept as
                // 150.
                if (value <= 0)
                {
                    workflowStepConfig.StepThresholdOptions.StopOnThreshold = false;
                    workflowStepConfig.StepThresholdOptions.ThresholdCount = 0;
                }
                else
                {
                    workflowStepConfig.StepThresholdOptions.StopOnThreshold = true;
                    workflowStepConfig.StepThresholdOptions.Type = ThresholdType.PercentOfScope;
                    workflowStepConfig.StepThresholdOptions.ThresholdCount = value;
                }
            }
        }

        public SystemEntry RunWithObject(SystemEntry sourceObject)
        {
            // Only the two ids and the entry are passed, and whatever entry the client returns is
            // handed back unchanged.
            return this.qcService.QcServiceClient.RunWorkflowStepWithObject(this.workflowStepConfig.WorkflowId, this.workflowStepConfig.Id, sourceObject);
        }
    }
}
