/*
 * Exception types for service errors, all derived from ApplicationException.
 * AttributeNotFoundInSchemaException builds its message from a resource format string and the
 * attribute name. It also keeps the name in AttributeName, so handlers can read it without parsing
 * the message.
 */
using System;
using Torritix.QuickConnect.ServerCommon.Properties;

namespace Torritix.QuickConnect.ServerCommon.Exceptions
{
    public class QcServiceException : ApplicationException
    {
        public QcServiceException(string message) : base(message)
        {
        }

        public QcServiceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class AttributeNotFoundInSchemaException : QcServiceException
    {
        public AttributeNotFoundInSchemaException(string attrName)
            : base(string.Format(ErrorStrings.AttrNotFoundInSchema, attrName))
        {
            AttributeName = attrName;
        }

        public string AttributeName { private set; get; }
    }
}
