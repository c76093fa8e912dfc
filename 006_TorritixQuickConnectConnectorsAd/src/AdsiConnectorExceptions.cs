/*
 * Defines two connector exceptions whose messages put the object name into a localized format
 * string from ErrorStrings. One is for a name that cannot fit into the new schema, and one is for
 * an object that already exists. Each exception has a second constructor that also keeps the
 * underlying exception as its inner exception.
 */
using System;
using System.DirectoryServices;

namespace Torritix.QuickConnect.Connectors.AdsiConnector
{
    public class CanNotFitObjectNameException : AdsiConnectorBaseException
    {
        /// <summary>
        /// The message is formatted when the exception is constructed, using the resource culture
        /// that is in effect at that moment.
        /// </summary>
        public CanNotFitObjectNameException(string objectName)
            : base(String.Format(ErrorStrings.CanNotFitObjectName, objectName)) { }

        public CanNotFitObjectNameException(string objectName, Exception innerException)
            : base(String.Format(ErrorStrings.CanNotFitObjectName, objectName),
                    innerException) { }
    }

    public class ObjectAlreadyExistException : AdsiConnectorBaseException
    {
        public ObjectAlreadyExistException(string objectName)
            : base(String.Format(ErrorStrings.ObjectAlreadyExist, objectName)) { }

        public ObjectAlreadyExistException(string objectName, Exception innerException)
            : base(String.Format(ErrorStrings.ObjectAlreadyExist, objectName),
                    innerException) { }
    }
}
