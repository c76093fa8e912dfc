namespace JalneBex.Common.Configuration
{
    /// <summary>
    /// Static factory class to create SyncSettings from a type enumeration
    /// </summary>
    public static class SyncSettingsFactory
    {
        /// <summary>
        /// Factory method to create special sync settings for Provisioning
        /// </summary>
        /// <returns>special settings for Provisioning</returns>
        public static SyncSettings CreateProvisionSyncSettings()
        {
            // Each call wraps a new inner settings object, so instances never share state.
            return new SyncSettings(new ProvisionSyncSettings());
        }

        /// <summary>
        /// Factory method to create special sync settings for Deprovisioning
        /// </summary>
        /// <returns>special settings for Deprovisioning</returns>
        public static SyncSettings CreateDeprovisionSyncSettings()
        {
            return new SyncSettings(new DeprovisionSyncSettings());
        }

        /// <summary>
        /// Factory method to create special sync settings for update
        /// </summary>
        /// <returns>special setttings for update</returns>
        public static SyncSettings CreateUpdateSyncSettings()
        {
            return new SyncSettings(new UpdateSyncSettings());
        }
    }
}
