/*
 * Joins an exception's message with the messages of its inner exceptions into one string, putting
 * a line of underscores between each pair.
 */
using System;
using System.Text;

namespace Torritix.QuickConnect.UI
{
	public static class ExceptionHelper
	{
        public static string GetRecursiveExceptionText(Exception ex)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(ex.Message);

            String messageBuff = ex.Message;

            for (Exception innerEx = ex.InnerException; innerEx!= null; innerEx = innerEx.InnerException)
            {
                // Each inner message is compared only with the last one appended, ignoring case,
                // so for messages A, a, B, A the result holds A, B, A.
                if (!String.Equals(messageBuff, innerEx.Message, StringComparison.OrdinalIgnoreCase))
                {
                    sb.Append("\r\n_____\r\n");
                    sb.Append(innerEx.Message);
                    messageBuff = innerEx.Message;
                }
            }

            return sb.ToString();
        }
	}
}
