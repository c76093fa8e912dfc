/*
 * Exception carrying an integer error code from an application lock request, with a message chosen
 * from that code.
 */
using System;

namespace JalneBex.QcDbConnection
{
    public class DbApplicationLockException : System.ApplicationException
    {
        /// <summary>
        /// The code is stored so callers can branch on it without parsing the message.
        /// </summary>
        private readonly int errorCode = 0;

        internal DbApplicationLockException(int errorCode) : base(GetErrorMessage(errorCode))
        {
            this.errorCode = errorCode;
        }

        public int ErrorCode
        {
            get { return errorCode; }
        }

        /// <summary>
        /// Maps the known codes -1, -2, -3 and -999 to fixed texts; any other code, for example 5,
        /// yields "Unknown error: 5.".
        /// </summary>
        static string GetErrorMessage(int errorCode)
        {
            switch (errorCode)
            {
                case -1:
                    return "Lock request timed out.";
                case -2:
                    return "Lock request was cancelled.";
                case -3:
                    return "Lock request was chosen as a deadlock victim.";
                case -999:
                    return "Parameter validation or other call error.";
                default:
                    return string.Format("Unknown error: {0}.", errorCode);
            }
        }
    }
}
