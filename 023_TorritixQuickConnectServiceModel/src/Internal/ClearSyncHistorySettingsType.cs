namespace Torritix.QuickConnect.ServiceModel.Internal
{
    ///<summary>
    /// Options for clearing the sync history
    ///</summary>
    public enum ClearSyncHistorySettingsType
    {
        ///<summary>
        /// Clear all records
        ///</summary>
        AllRecords,
        ///<summary>
        /// Clear records older than a number of days
        ///</summary>
        OlderThanDays
    }
}
