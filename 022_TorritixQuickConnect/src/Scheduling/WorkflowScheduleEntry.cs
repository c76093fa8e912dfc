/*
 * Represents a scheduled job for one workflow. Execute asks the execution manager to start that
 * workflow by schedule and logs any exception as a warning instead of rethrowing it. Equality and
 * hashing use only the workflow id, so two entries for the same workflow are interchangeable.
 */
using NLog;

namespace Torritix.QuickConnect.Scheduling {
    using System;
    using static Torritix.QuickConnect.Server.Managers;

    internal class WorkflowScheduleEntry : IScheduleEntry {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly Guid workflowId;

        public Guid WorkflowId {
            get { return workflowId; }
        }

        public WorkflowScheduleEntry( Guid workflowId ) {
            log.Debug( "workflowId: {0}", workflowId );
            this.workflowId = workflowId;
        }

        public void Execute() {
            log.Debug( "{" );
            try {
                try {
                    if ( log.IsDebugEnabled ) {
                        log.Debug( "Run workflow from scheduler. WorkflowId: {0}", WorkflowId );
                    }

                    // A failure here stops at the catch below, so the scheduler calling Execute
                    // never sees it.
                    ExecutionManager.StartWorkflowBySchedule( workflowId);
                }
                catch( Exception e ) {
                    log.WarnException( "Failed!", e );
                }
            }
            finally {
                log.Debug( "}" );
            }
        }

        /// <summary>
        /// Entries of any other type, or null, are never equal. Matching workflow ids are always
        /// equal.
        /// </summary>
        public override bool Equals( object obj ) {
            var o = obj as WorkflowScheduleEntry;
            if( o != null ) {
                return o.WorkflowId.Equals( WorkflowId );
            }
            return false;
        }

        public override int  GetHashCode() {
            return workflowId.GetHashCode();
        }

        public override string ToString() {
            return string.Format( "WorkflowScheduleEntry. workflowId: {0}", workflowId );
        }
    }
}
