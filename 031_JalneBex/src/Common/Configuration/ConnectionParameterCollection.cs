using System;
using System.Collections;
using System.Collections.Generic;
using JalneBex.Common.Collections;
using JalneBex.ConnectorModel;

namespace JalneBex.Common.Configuration
{
    /// <summary>
    /// The parameters of a connection, keyed by name without regard to case, so "Host" and "HOST"
    /// are the same entry; adding a second one with the same name is a duplicate key.
    /// </summary>
    public class ConnectionParameterCollection : DenyNullsKeyedCollection<string, ConnectionParameter>, IConnectionParameterCollection
    {
        public ConnectionParameterCollection()
            : base(parameter => parameter.Name, StringComparer.OrdinalIgnoreCase)
        {
        }

        IConnectionParameter IConnectionParameterCollection.this[string parameterName]
        {
            get { return this[parameterName]; }
        }

        /// <summary>
        /// Deep copy: each parameter is cloned, so changes to the copy leave this collection's
        /// parameters untouched.
        /// </summary>
        public ConnectionParameterCollection Clone()
        {
            ConnectionParameterCollection clone = new ConnectionParameterCollection();
            foreach (ConnectionParameter parameter in this)
            {
                clone.Add(parameter.Clone());
            }
            return clone;
        }

        public IConnectionParameter Add(string parameterName)
        {
            return Add(parameterName, string.Empty, false);
        }

        public IConnectionParameter Add(string parameterName, string parameterValue)
        {
            return Add(parameterName, parameterValue, false);
        }

        public IConnectionParameter Add(string parameterName, string parameterValue, bool encryptValue)
        {
            ConnectionParameter param = new ConnectionParameter(parameterName, parameterValue, encryptValue);
            Add(param);
            return param;
        }

        IConnectionParameterCollection IConnectionParameterCollection.Clone()
        {
            return Clone();
        }

        IEnumerator<IConnectionParameter> IEnumerable<IConnectionParameter>.GetEnumerator()
        {
            foreach (ConnectionParameter param in this)
                yield return param;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
