/*
 * Defines an exception that carries either a message alone or an inner exception under an empty
 * message.
 */
using System;

namespace JalneBex.QcProjects.Exceptions
{
    public class CalculatorException : ApplicationException
    {
        public CalculatorException(Exception innerException) : base(string.Empty, innerException)
        {
        }

        public CalculatorException(String message) : base(message)
        {
        }
    }
}
