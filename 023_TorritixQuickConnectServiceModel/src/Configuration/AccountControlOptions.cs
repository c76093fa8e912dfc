using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// These are the settings for newly created accounts. By default the account is created
    /// disabled and the user must change the password at next logon.
    /// </summary>
    public class AccountControlOptions
    {
        private bool changePasswordAtNextLogon = true;
        private bool cannotChangePassword = false;
        private bool passwordNeverExpires = false;
        private bool accountIsDisabled = true;

        /// <summary>
        /// Only this assembly can create instances.
        /// </summary>
        internal AccountControlOptions()
        { }

        public bool ChangePasswordAtNextLogon
        {
            get { return changePasswordAtNextLogon; }
            set { changePasswordAtNextLogon = value; }
        }

        public bool CannotChangePassword
        {
            get { return cannotChangePassword; }
            set { cannotChangePassword = value; }
        }
        
        public bool PasswordNeverExpires
        {
            get { return passwordNeverExpires; }
            set { passwordNeverExpires = value; }
        }

        public bool AccountIsDisabled
        {
            get { return accountIsDisabled; }
            set { accountIsDisabled = value; }
        }

    }
}
