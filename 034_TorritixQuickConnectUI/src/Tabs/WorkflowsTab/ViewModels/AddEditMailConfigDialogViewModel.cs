using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels
{
    /// <summary>
    /// View model of the outgoing mail (SMTP) profile dialog. A null config means a new profile.
    /// Each field is checked as it is set; Validate refuses while any field is wrong.
    /// </summary>
    public class AddEditMailConfigDialogViewModel : ViewModelBase
    {
        private const string ErrorHeader = "Invalid mail profile";

        private readonly EmailConfig _config;
        private readonly EmailSmtpConfig _smtp;
        private readonly bool _isAdd;

        public AddEditMailConfigDialogViewModel(EmailConfig config)
        {
            _isAdd = config == null;
            _config = config ?? new EmailConfig { ConfigType = EmailConfigType.Smtp };
            _smtp = _config.Config as EmailSmtpConfig;
            if (_smtp == null)
            {
                _smtp = new EmailSmtpConfig { SmtpPort = 25 };
                _config.Config = _smtp;
                _config.ConfigType = EmailConfigType.Smtp;
            }

            CheckAll();
        }

        public bool IsAdd
        {
            get { return _isAdd; }
        }

        public EmailConfig Config
        {
            get { return _config; }
        }

        public string ConfigName
        {
            get { return _config.ConfigName; }
            set { _config.ConfigName = value; CheckName(); Notify("ConfigName"); }
        }

        public bool IsDefault
        {
            get { return _config.IsDefault; }
            set { _config.IsDefault = value; Notify("IsDefault"); }
        }

        public string SmtpServer
        {
            get { return _smtp.SmtpServer; }
            set { _smtp.SmtpServer = value; CheckServer(); Notify("SmtpServer"); }
        }

        public int SmtpPort
        {
            get { return _smtp.SmtpPort; }
            set { _smtp.SmtpPort = value; CheckPort(); Notify("SmtpPort"); }
        }

        public bool UseSSL
        {
            get { return _smtp.UseSSL; }
            set { _smtp.UseSSL = value; Notify("UseSSL"); }
        }

        public bool UseCredentials
        {
            get { return _smtp.UseCredentials; }
            set { _smtp.UseCredentials = value; CheckUserName(); Notify("UseCredentials"); }
        }

        public string UserName
        {
            get { return _smtp.UserName; }
            set { _smtp.UserName = value; CheckUserName(); Notify("UserName"); }
        }

        public string UserPassword
        {
            get { return _smtp.UserPassword == null ? null : _smtp.UserPassword.Value; }
            set
            {
                if (_smtp.UserPassword == null)
                {
                    _smtp.UserPassword = new SecureParameter();
                }

                _smtp.UserPassword.Value = value;
                Notify("UserPassword");
            }
        }

        public string SenderEmail
        {
            get { return _smtp.SenderEmail; }
            set { _smtp.SenderEmail = value; CheckSenderEmail(); Notify("SenderEmail"); }
        }

        public string SenderName
        {
            get { return _smtp.SenderName; }
            set { _smtp.SenderName = value; Notify("SenderName"); }
        }

        private void CheckAll()
        {
            CheckName();
            CheckServer();
            CheckPort();
            CheckUserName();
            CheckSenderEmail();
        }

        private void CheckName()
        {
            SetError("ConfigName", string.IsNullOrWhiteSpace(ConfigName)
                ? new ValidationErrorMessage(ErrorHeader, "Specify the profile name.") : null);
        }

        private void CheckServer()
        {
            SetError("SmtpServer", string.IsNullOrWhiteSpace(SmtpServer)
                ? new ValidationErrorMessage(ErrorHeader, "Specify the SMTP server.") : null);
        }

        private void CheckPort()
        {
            SetError("SmtpPort", SmtpPort < 1 || SmtpPort > 65535
                ? new ValidationErrorMessage(ErrorHeader, "The SMTP port must be between 1 and 65535.") : null);
        }

        private void CheckUserName()
        {
            SetError("UserName", UseCredentials && string.IsNullOrWhiteSpace(UserName)
                ? new ValidationErrorMessage(ErrorHeader, "Specify the user name to authenticate with.") : null);
        }

        private void CheckSenderEmail()
        {
            var email = SenderEmail;
            int at = email == null ? -1 : email.IndexOf('@');
            bool valid = at > 0 && at < email.Length - 1 && email.IndexOf('@', at + 1) < 0 && email.Trim() == email;
            SetError("SenderEmail", !valid
                ? new ValidationErrorMessage(ErrorHeader, "Specify a valid sender e-mail address.") : null);
        }
    }
}
