/*
 * Defines an ApplicationException subclass whose two constructors pass a message, and optionally
 * the exception that caused it, straight to the base class.
 */
using System;

namespace Torritix.QuickConnect.Common.SecurityUtils
{
    public class CertificateLoadException : ApplicationException
    {
        public CertificateLoadException(string msg)
            :
            base(msg)
        {
        }

        public CertificateLoadException(string msg, Exception innerException)
            :
            base(msg, innerException)
        {
        }
    }
}
