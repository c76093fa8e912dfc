using System;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.RalveLia
{
	/// <summary>
	/// Immutable serializable snapshot of one object's sync outcome; build it through
	/// FromObjectSyncStatus.
	/// </summary>
	[Serializable]
	public class QcObjectSyncStatus
	{
        private readonly SystemEntry _target;
        private readonly SyncStatusType _status;
        private readonly string _errorMessage;

        /// <summary>
        /// static QcObjectSyncStatus constructor is used as a coverter of 
        /// IObjectSyncStatus instances into QcObjectSyncStatus instances
        /// </summary>
        public static QcObjectSyncStatus FromObjectSyncStatus(ObjectSyncStatus syncStatus)
        {
            if (syncStatus == null)
            {
                throw new ArgumentNullException("syncStatus");
            }
            // Copies the three values by reference; the SystemEntry object itself is shared with
            // the source status.
            return new QcObjectSyncStatus(syncStatus.Object, syncStatus.StatusType, syncStatus.ErrorMessage);
        }

        /// <summary>
        /// private contructor - this class is supposed to be
        /// created only by FromObjectSyncStatus method
        /// </summary>
        private QcObjectSyncStatus(SystemEntry target, SyncStatusType statusType, string errorMessage)
        {
            _target = target;
            _status = statusType;
            _errorMessage = errorMessage;
        }

        public string ErrorMessage { get { return _errorMessage; } }

        public SystemEntry Object { get { return _target; } }

        public SyncStatusType StatusType { get { return _status; } } 
	}
}
