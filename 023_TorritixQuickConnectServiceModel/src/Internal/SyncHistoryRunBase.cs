/*
 * Supplies the fields every history run shares (service, start and end times, error message) as
 * data members, and leaves the name, run type and status to each derived run class. IsFinished is
 * derived: a run counts as finished once EndTime differs from DateTime.MinValue, the default of an
 * unset DateTime. Code that ends a run must therefore set EndTime for the run to read as finished.
 */
using System;
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    [DataContract]
    public abstract class SyncHistoryRunBase : ISyncHistoryRun
    {
        #region Members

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

        #endregion

        #region ISyncHistoryRun Members

        public abstract string RunName { get; }

        public Guid ServiceId { get { return serviceId; } set { serviceId = value; } }

        public string ServiceName { get { return serviceName; } set { serviceName = value; } }

        public DateTime StartTime { get { return startTime; } set { startTime = value; } }

        public DateTime EndTime { get { return endTime; } set { endTime = value; } }

		public bool IsFinished { get { return endTime != DateTime.MinValue; } }

		/// <summary>
		/// The derived run classes read this value to report Failed; a null or empty value means no
		/// error.
		/// </summary>
		public string ErrorMessage { get { return errorMessage; } set { errorMessage = value; } }

		public abstract SyncHistoryRunType RunType { get; }

		public abstract RunStatus Status { get; }

		#endregion
	}
}
