/*
 * Exception type with no members of its own; each constructor passes its arguments straight to
 * System.Exception.
 */
using System;

namespace Torritix.QuickConnect.ServiceModel
{
    public class QcException : Exception
    {
        public QcException()
        {
        }
        public QcException(string message) : base(message)
        {
        }
        public QcException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
