/*
 * Joins the message of an exception and of each inner exception into one text, with a separator
 * line between messages, and skips a message that matches the last appended one, ignoring case.
 */
using System;
using System.Text;

namespace Torritix.QuickConnect.QuickConnectMigration
{
    public static class ExceptionHelper
    {
        public static string GetRecursiveExceptionText(Exception ex)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(ex.Message);
            var previousExceptionText = ex.Message;
            for (var current = ex.InnerException; current != null; current = current.InnerException)
            {
                // Only the last appended message is compared, so messages A, A, B, A yield A, B,
                // A.
                if(!string.Equals(previousExceptionText, current.Message, StringComparison.OrdinalIgnoreCase))
                {
                    sb.Append("\r\n_____\r\n");
                    sb.Append(current.Message);
                    previousExceptionText = current.Message;
                }
            }
            return sb.ToString();
        }
    }
}
