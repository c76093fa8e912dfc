using System;
using System.Text;

namespace Torritix.QuickConnect.ServerCommon
{
    public static class Utils
    {
        /// <summary>
        /// The exception's message followed, one per line, by the messages of its inner
        /// exceptions; an inner message equal (ignoring case) to the last inner one appended is
        /// skipped. Null when there is no exception.
        /// </summary>
        public static string BuildExceptionMessage(Exception ex)
        {
            if (ex == null)
            {
                return null;
            }

            string prevMessage = string.Empty;
            StringBuilder messageBuilder = new StringBuilder(ex.Message);
            for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
            {
                if (!string.Equals(prevMessage, innerException.Message, StringComparison.OrdinalIgnoreCase))
                {
                    messageBuilder.AppendLine();
                    messageBuilder.Append(innerException.Message);
                    prevMessage = innerException.Message;
                }
            }

            return messageBuilder.ToString();
        }
    }
}
