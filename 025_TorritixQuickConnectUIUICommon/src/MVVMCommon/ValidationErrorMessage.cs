/*
 * Holds a validation error's header and message; ToString joins them with a CRLF, so the header
 * "Name" and the message "Required" print on two lines.
 */
namespace Torritix.QuickConnect.UI.UICommon.MVVMCommon
{
    public class ValidationErrorMessage
    {
        private const string DELIMETER = "\r\n";

        public string Header
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }

        public ValidationErrorMessage(string header, string message)
        {
            this.Header = header;
            this.Message = message;
        }

        public override string ToString()
        {
            return string.Join(DELIMETER, Header, Message);
        }
    }
}
