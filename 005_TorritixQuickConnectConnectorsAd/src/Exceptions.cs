using System;

namespace Torritix.QuickConnect.Connectors.AdConnectorBase
{
    /// <summary>
    /// The exception that is thrown when was tryed con construct AD name for object, but it cannot be completed. 
    /// </summary>
    public class CanNotFitObjectNameException : AdConnectorBaseException
    {
        /// <summary>
        /// The message is built from the CanNotFitObjectName resource with objectName filling {0}.
        /// </summary>
        public CanNotFitObjectNameException(string objectName)
            : base(String.Format(ErrorStrings.CanNotFitObjectName, objectName))
        {
        }

        public CanNotFitObjectNameException(string objectName, Exception innerException)
            : base(String.Format(ErrorStrings.CanNotFitObjectName, objectName), innerException)
        {
        }
    }

    /// <summary>
    /// The exception that is thrown when was tryed con construct AD name for object, but it already exist. 
    /// </summary>
    public class ObjectAlreadyExistException : AdConnectorBaseException
    {
        /// <summary>
        /// The message is built from the ObjectAlreadyExist resource with objectName filling {0}.
        /// </summary>
        public ObjectAlreadyExistException(string objectName)
            : base(String.Format(ErrorStrings.ObjectAlreadyExist, objectName))
        {
        }

        public ObjectAlreadyExistException(string objectName, Exception innerException)
            : base(String.Format(ErrorStrings.ObjectAlreadyExist, objectName), innerException)
        {
        }
    }

}
