/*
 * Calculator failure exception, built from a message alone or wrapping an inner exception under an
 * empty message.
 */
using System;

namespace Torritix.QuickConnect.QcProjects.Exceptions
{
    public class CalculatorException : ApplicationException
    {
        public CalculatorException(Exception innerException)
            : base(String.Empty, innerException)
        { }

        public CalculatorException(String message)
            : base(message)
        { }
    }
}
