/*
 * Holds a connection's password synchronization settings: whether sync is enabled, whether a
 * post-sync script runs, and that script's text. Connection52 fills these from XML and writes them
 * back. Both flags start false and the script starts empty.
 */
namespace Torritix.QuickConnect.Migration
{
    internal class PasswordSynchronizationOptions
    {
        private bool isPasswordSyncEnabled;
        private bool runPostSyncScript;
        private string postSyncScript = string.Empty;

        internal PasswordSynchronizationOptions()
        {
        }

        public bool IsPasswordSyncEnabled
        {
            get
            {
                return this.isPasswordSyncEnabled;
            }
            set
            {
                this.isPasswordSyncEnabled = value;
            }
        }

        public bool RunPostSyncScript
        {
            get
            {
                return this.runPostSyncScript;
            }
            set
            {
                this.runPostSyncScript = value;
            }
        }

        public string PostSyncScript
        {
            get
            {
                return this.postSyncScript;
            }
            set
            {
                this.postSyncScript = value;
            }
        }
    }
}
