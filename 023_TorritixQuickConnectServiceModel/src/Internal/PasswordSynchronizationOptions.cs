
namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// PasswordSynchronizationOptions class
    /// </summary>
    public class PasswordSynchronizationOptions
    {
        /// <summary>
        /// Password synchronization is off by default, because a bool field defaults to false.
        /// </summary>
        private bool isPasswordSyncEnabled;

        /// <summary>
        /// PasswordSynchronizationOptions
        /// </summary>
        internal PasswordSynchronizationOptions()
        { }

        /// <summary>
        /// Represent is Password Synchronization Enabled Option
        /// </summary>
        public bool IsPasswordSyncEnabled
        {
            get { return isPasswordSyncEnabled; }
            set { isPasswordSyncEnabled = value; }
        }
    }
}
