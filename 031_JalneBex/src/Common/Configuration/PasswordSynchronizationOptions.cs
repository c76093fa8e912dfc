namespace JalneBex.Common.Configuration
{
    /// <summary>
    /// Options for password synchronization
    /// </summary>
    public class PasswordSynchronizationOptions
    {
        /// <summary>
        /// All options start off, with an empty script, until they are set.
        /// </summary>
        private bool isPasswordSyncEnabled = false;
        private bool runPostSyncScript = false;
        private string postSyncScript = string.Empty;
        /// <summary>
        /// Constructor
        /// </summary>
        internal PasswordSynchronizationOptions()
        {}

        /// <summary>
        /// Returns true if password sync is enabled, false otherwise
        /// </summary>
        public bool IsPasswordSyncEnabled
        {
            get { return this.isPasswordSyncEnabled; }
            set { this.isPasswordSyncEnabled = value; }
        }

        /// <summary>
        /// Returns true if run post sync script is enabled, false otherwise
        /// </summary>
        public bool RunPostSyncScript
        {
            get { return this.runPostSyncScript; }
            set { this.runPostSyncScript = value; }
        }

        /// <summary>
        /// Returns script should be injected
        /// </summary>
        public string PostSyncScript
        {
            get { return this.postSyncScript; }
            set { this.postSyncScript = value; }
        }
    }
}
