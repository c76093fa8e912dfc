using System;

namespace Torritix.QuickConnect.UnifiedConnectorModel
{
    // The enums of the connector model, as part 031 (JalneBex.ConnectorModel) holds them.

    public enum QcAttributeOperation
    {
        Add,
        Delete,
        Replace,
    }

    /// <summary>
    /// Serializable: binary serialization keeps the numeric value, so keep the members in order.
    /// </summary>
    [Serializable]
    public enum QcAttributeType
    {
        Unspecified,
        String,
        Boolean,
        Integer,
        LargeInteger,
        DateTime,
        Binary,
        ObjectReference,
    }

    [Serializable]
    public enum ScopeEntryType
    {
        /// <summary>
        /// Include is 0, the default for an entry type that is never set.
        /// </summary>
        Include,
        Exclude,
    }

    public enum SyncStatusType
    {
        OutOfSyncScope,
        UpToDate,
        SuccessSynced,
        SyncError,
        // What the service tells a source connector about an imported object's mapping
        // (022 NotifySourceConnectorAbout*Job), and the sending states a connector reports on
        // (017); appended so the members above keep their values.
        Mapped,
        NotMapped,
        SendingPending,
        SendingCompleted,
        SendingFailed,
    }
}
