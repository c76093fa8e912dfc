/*
 * Defines an assembly-internal serializable exception type with no members of its own; each
 * constructor passes its arguments unchanged to System.Exception.
 */
using System;


namespace Torritix.QuickConnect.Connectors.RalveLia
{
    [Serializable()]
    class OimException : System.Exception
    {
        public OimException() : base() { }
        public OimException(string message) : base(message) { }
        public OimException(string message, System.Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Deserialization constructor that lets the Serializable type be rebuilt from
        /// SerializationInfo.
        /// </summary>
        public OimException(System.Runtime.Serialization.SerializationInfo info,
           System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
