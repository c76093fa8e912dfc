/*
 * Wraps an internal mapping status event as a public event argument and exposes its time, a
 * reduced execution status and a run summary that is built on first use and cached. Every getter
 * reads from the wrapped status, so the instance reflects that object as it was handed in.
 */
using System;

using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    public class QcMappingEventArgs : EventArgs
    {
        readonly MappingStatusEventArgs mappingStatusEventArgs;
        QcMappingRunSummary qcMappingRunSummary;


        internal QcMappingEventArgs(MappingStatusEventArgs mappingStatusEventArgs)
        {
            // Rejecting null here lets every getter dereference the wrapped status without checks.
            if (mappingStatusEventArgs == null) throw new ArgumentNullException("mappingStatusEventArgs");
            this.mappingStatusEventArgs = mappingStatusEventArgs;
        }

        public DateTime ExecutionTime
        {
            get { return mappingStatusEventArgs.Time; }
        }
        
        public QcExecutionStatus ExecutionStatus
        {
            get 
            {
                var stage = mappingStatusEventArgs.Status.Stage;
                var mode = mappingStatusEventArgs.Status.Mode;

                // A finished test-mode run is checked before the switch; otherwise it would hit
                // the Finished case below and report Finished instead of ReadyToCommitChanges.
                if (stage == ExecutionStage.Finished && mode == ExecutionMode.TestMode)
                {
                    return QcExecutionStatus.ReadyToCommitChanges;
                }
                
                switch (stage)
                {
                    case ExecutionStage.Stopped:
                    case ExecutionStage.Finished:
                    case ExecutionStage.Failed:
                        return QcExecutionStatus.Finished;

                    case ExecutionStage.Started:
                    case ExecutionStage.Initialized:
                    case ExecutionStage.InProgress:
                        return QcExecutionStatus.InProgress;
                }
                
                // Any stage not listed above is reported as InProgress.
                return QcExecutionStatus.InProgress;
            }
        }

        public QcMappingRunSummary RunSummary
        {
            get
            {
                // The summary is built once from the status and cached, so repeated reads return
                // the same instance.
                if (qcMappingRunSummary == null)
                {
                    qcMappingRunSummary = new QcMappingNotificationRunSummary(mappingStatusEventArgs.Status);
                }

                return qcMappingRunSummary;
            }
        }
    }
}
