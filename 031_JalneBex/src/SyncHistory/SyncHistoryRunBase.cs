/*
 * Provides the shared fields of a serializable sync history run and leaves its name, type and
 * status to derived classes. Start and end times are plain settable values, and a run counts as
 * finished once an end time other than DateTime.MinValue is set.
 */
#region Using Directives

using System;
using System.Runtime.Serialization;

#endregion

namespace JalneBex.SyncHistory
{
    [DataContract]
    public abstract class SyncHistoryRunBase : ISyncHistoryRun
    {
        [DataMember]
        private Guid serviceId;
        [DataMember]
        private string serviceName;
        [DataMember]
        private DateTime startTime;
        [DataMember]
        private DateTime endTime;
        [DataMember]
        private string errorMessage;

        #region ISyncHistoryRun Members

        /// <summary>
        /// Derived classes supply name, type and status; none of them has a DataMember field here.
        /// </summary>
        public abstract string RunName { get; }

        public abstract SyncHistoryRunType RunType { get; }

        public Guid ServiceId
        {
            get { return serviceId; }
            set { serviceId = value; }
        }

        public string ServiceName
        {
            get { return serviceName; }
            set { serviceName = value; }
        }

        public DateTime StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        public DateTime EndTime
        {
            get { return endTime; }
            set { endTime = value; }
        }

        public bool IsFinished
        {
            // DateTime.MinValue is the default of an unset field, so a new run reads as
            // unfinished, and setting EndTime back to MinValue makes it unfinished again.
            get { return endTime != DateTime.MinValue; }
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; }
        }

        public abstract RunStatus Status { get; }

        #endregion
    }
}
