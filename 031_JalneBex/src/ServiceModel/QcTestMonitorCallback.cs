using System;
using JalneBex.Execution.Statuses;
using JalneBex.Counters;

using Logger = NLog.Logger;

namespace JalneBex.ServiceModel
{
    /// <summary>
    /// Turns service callbacks into local events; handler failures are logged as warnings and never
    /// returned to the caller.
    /// </summary>
    public class QcServiceMonitorCallback : IQcServiceMonitorCallback
    {
        private static readonly Logger log = NLog.LogManager.GetCurrentClassLogger();

        #region monitoring events

        public event EventHandler<WorkflowStatusEventArgs> OnWorkflowStatusChanged;

        public event EventHandler<MappingStatusEventArgs> OnMappingStatusChanged;

        public event EventHandler<TestModeMappingCountersChangedEventArgs> OnTestModeMappingCountersChanged;

        #endregion

        #region monitoring callbacks

        public void WorkflowStatusChanged(DateTime time, WorkflowStatus status)
        {
            try
            {
                // Copying the delegate first keeps a handler removed on another thread from
                // leaving a null to invoke.
                var localHandler = OnWorkflowStatusChanged;
                if ( localHandler != null )
                {
                    // A handler that throws stops the later subscribers of this event for this
                    // call, since the catch surrounds the whole invocation.
                    localHandler.Invoke(this, new WorkflowStatusEventArgs(time, status));
                }
            }
            catch ( Exception ex )
            {
                log.WarnException("Failed!", ex);
            }
        }

        public void MappingStatusChanged(DateTime time, MappingStatus status)
        {
            try
            {
                // Same local copy as above, so unsubscribing during the check cannot cause a null
                // call.
                var localHandler = OnMappingStatusChanged;
                if ( localHandler != null )
                {
                    localHandler.Invoke(this, new MappingStatusEventArgs(time, status));
                }
            }
            catch ( Exception ex )
            {
                log.WarnException("Failed!", ex);
            }
        }

        public void TestModeMappingCountersChanged(DateTime time, long mappingRunId, QcCounterCollection counters)
        {
            try
            {
                // Same local copy and warning-only handling apply to the test-mode counter event.
                var localHandler = OnTestModeMappingCountersChanged;
                if ( localHandler != null )
                {
                    localHandler.Invoke(this, new TestModeMappingCountersChangedEventArgs(time, mappingRunId, counters));
                }
            }
            catch ( Exception ex )
            {
                log.WarnException("Failed!", ex);
            }
        }

        #endregion
    }

    /// <summary>
    /// Represents event argument class contained information about 'workflow status changed event'
    /// </summary>
    public class WorkflowStatusEventArgs : EventArgs
    {
        #region Private readonly fields

        private readonly WorkflowStatus status;
        private readonly DateTime       time;

        #endregion

        /// <summary>
        /// Initializes new instance of <see cref="WorkflowStatusEventArgs"/> class with given status
        /// </summary>
        /// <param name="time"></param>
        /// <param name="status"></param>
        public WorkflowStatusEventArgs(DateTime time, WorkflowStatus status)
        {
            this.time = time;
            this.status = status;
        }

        #region Public properties

        /// <summary>
        /// Gets the workflow status
        /// </summary>
        public WorkflowStatus Status{get
        {
            return this.status;
        }}

        /// <summary>
        /// Gets the workflow id
        /// </summary>
        public Guid           WorkflowId{get
        {
            // Reads through the status, so a null status makes this getter throw.
            return this.status.WorkflowId;
        }}

        /// <summary>
        /// Gets the event time
        /// </summary>
        public DateTime       Time{get
        {
            return this.time;
        }}

        #endregion
    }

    /// <summary>
    /// Represents event argument class contained information about 'mapping status changed event'
    /// </summary>
    public class MappingStatusEventArgs : EventArgs
    {
        #region Private fields

        private readonly MappingStatus status;
        private readonly DateTime time;
        #endregion
        #region Constructors

        /// <summary>
        /// Initializes new instance of <see cref="MappingStatusEventArgs"/> class with given <paramref name="status"/> and <paramref name="time"/> parameters
        /// </summary>
        /// <param name="time"></param>
        /// <param name="status"></param>
        public MappingStatusEventArgs(DateTime time, MappingStatus status)
        {
            this.time = time;
            this.status = status;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the mapping status
        /// </summary>
        public MappingStatus Status
        {
            get
            {
                return this.status;
            }
        }

        /// <summary>
        /// Gets the linked connections pair id of associated mapping
        /// </summary>
        public Guid LinkedConnectionsPairId
        {
            get
            {
                // Both pair ids come from the status and throw if the status is null.
                return this.Status.LinkedConnectionsPairId;
            }
        }

        /// <summary>
        /// Gets the linked object types pair id of associated mapping
        /// </summary>
        public Guid LinkedObjectTypesPairId
        {
            get
            {
                return this.Status.LinkedObjectTypesPairId;
            }
        }

        /// <summary>
        /// Gets the event time
        /// </summary>
        public DateTime Time{get
        {
            return this.time;
        }}

        #endregion
    }

    /// <summary>
    /// Represents event argument class contained information about 'mapping test mode', counters changed event
    /// </summary>
    public class TestModeMappingCountersChangedEventArgs : EventArgs
    {
        #region Private readonly fields

        /// <summary>
        /// The collection is stored by reference as passed, so changes by the sender after raising
        /// remain visible.
        /// </summary>
        private readonly QcCounterCollection counters;
        private readonly long                mappingRunId;
        private readonly DateTime            time;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes new instance of <see cref="TestModeMappingCountersChangedEventArgs"/> with given parameters
        /// </summary>
        /// <param name="time"></param>
        /// <param name="mappingRunId"></param>
        /// <param name="counters"></param>
        public TestModeMappingCountersChangedEventArgs(DateTime time, long mappingRunId, QcCounterCollection counters)
        {
            this.time = time;
            this.mappingRunId = mappingRunId;
            this.counters = counters;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the event time
        /// </summary>
        public DateTime Time{get
        {
            return this.time;
        }}

        /// <summary>
        /// Gets the mapping run id of associated mapping test launch
        /// </summary>
        public long MappingRunId{get
        {
            return this.mappingRunId;
        }}

        /// <summary>
        /// Gets the counters collection of associated mapping test launch
        /// </summary>
        public QcCounterCollection Counters{get
        {
            return this.counters;
        }}

        #endregion
    }
}
