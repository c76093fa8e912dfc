using System.Linq;
using System.Text.RegularExpressions;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels
{
    /// <summary>
    /// View model of the workflow alert dialog: when to send mail, to whom, and for which steps.
    /// Each field is checked as it is set; Validate refuses while any field is wrong.
    /// </summary>
    public class EmailNotificationAddDialogViewModel : ViewModelBase
    {
        private const string ErrorHeader = "Invalid alert";

        /// <summary>
        /// Step numbers and ranges separated by commas, such as "1, 3-5" (the form the server reads).
        /// </summary>
        private static readonly Regex StepsPattern = new Regex(@"^\s*\d+\s*(-\s*\d+\s*)?(,\s*\d+\s*(-\s*\d+\s*)?)*,?\s*$");

        private readonly EmailNotificationEventConfig _config;
        private readonly bool _isAdd;

        public EmailNotificationAddDialogViewModel()
            : this(new EmailNotificationEventConfig(), true)
        {
        }

        public EmailNotificationAddDialogViewModel(EmailNotificationEventConfig config)
            : this(config, false)
        {
        }

        private EmailNotificationAddDialogViewModel(EmailNotificationEventConfig config, bool isAdd)
        {
            _config = config;
            _isAdd = isAdd;
            CheckRecipients();
            CheckSteps();
        }

        public bool IsAdd
        {
            get { return _isAdd; }
        }

        public EmailNotificationEventConfig Config
        {
            get { return _config; }
        }

        public EMailNotificationEvents NotificationEvent
        {
            get { return _config.EMailNotificationEvent; }
            set { _config.EMailNotificationEvent = value; Notify("NotificationEvent"); }
        }

        /// <summary>
        /// Addresses separated by semicolons.
        /// </summary>
        public string Recipients
        {
            get { return _config.EMailRecipients; }
            set { _config.EMailRecipients = value; CheckRecipients(); Notify("Recipients"); }
        }

        public string Subject
        {
            get { return _config.EMailSubject; }
            set { _config.EMailSubject = value; Notify("Subject"); }
        }

        public bool NotifyAllSteps
        {
            get { return _config.NotifyAllSteps; }
            set { _config.NotifyAllSteps = value; CheckSteps(); Notify("NotifyAllSteps"); }
        }

        public string NotificationSteps
        {
            get { return _config.NotificationStepsIndexes; }
            set { _config.NotificationStepsIndexes = value; CheckSteps(); Notify("NotificationSteps"); }
        }

        public bool IgnoreNonFatalErrors
        {
            get { return _config.IgnoreNonFatalErrors; }
            set { _config.IgnoreNonFatalErrors = value; Notify("IgnoreNonFatalErrors"); }
        }

        public bool IgnoreMappingErrors
        {
            get { return _config.IgnoreMappingErrors; }
            set { _config.IgnoreMappingErrors = value; Notify("IgnoreMappingErrors"); }
        }

        private void CheckRecipients()
        {
            var addresses = (Recipients ?? string.Empty).Split(';').Select(a => a.Trim()).Where(a => a.Length > 0).ToList();
            bool valid = addresses.Count > 0 && addresses.All(a => a.IndexOf('@') > 0 && a.IndexOf('@') < a.Length - 1 && a.IndexOf(' ') < 0);
            SetError("Recipients", valid ? null : new ValidationErrorMessage(ErrorHeader, "Specify one or more e-mail addresses separated by semicolons."));
        }

        private void CheckSteps()
        {
            bool valid = NotifyAllSteps || (NotificationSteps != null && StepsPattern.IsMatch(NotificationSteps));
            SetError("NotificationSteps", valid ? null : new ValidationErrorMessage(ErrorHeader, "Specify step numbers or ranges separated by commas, for example 1, 3-5."));
        }
    }
}
