/*
 * Keyed collection of ConnectionParameter objects, keyed by Name, that also serves as an
 * IConnectionParameterCollection. The explicit interface members forward to the public ones or to
 * the base collection. The Add overloads build a parameter from a name, a value and an encryption
 * flag before storing it.
 */
using System;
using Torritix.QuickConnect.UnifiedConnectorModel;
using System.Collections.Generic;
using IConnectionParameter = Torritix.QuickConnect.UnifiedConnectorModel.IConnectionParameter;
using System.Collections;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    public class ConnectionParameterCollection : ConfigurationObjectsKeyedCollection<string, ConnectionParameter>,
        Torritix.QuickConnect.UnifiedConnectorModel.IConnectionParameterCollection
    {
        /// <summary>
        /// Hands StringComparer.OrdinalIgnoreCase to the base along with the key selector; under
        /// that comparer "Server" and "SERVER" are the same key.
        /// </summary>
        internal ConnectionParameterCollection() : base(delegate(ConnectionParameter parameter) { return parameter.Name; }, StringComparer.OrdinalIgnoreCase)
        {
        }

        IConnectionParameter IConnectionParameterCollection.this[string parameterName]
        {
            get { return this[parameterName]; }
        }

        public ConnectionParameterCollection Clone()
        {
            // Builds a new collection with the same key setup and adds parameter.Clone() of every
            // entry rather than the entries themselves.
            ConnectionParameterCollection clone = new ConnectionParameterCollection();
            foreach (ConnectionParameter parameter in this)
            {
                clone.Add(parameter.Clone());
            }
            return clone;
        }

        public IConnectionParameter Add(string parameterName)
        {
            // Shorthand for an unencrypted parameter with an empty value.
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
            return this.Clone();
        }

        IEnumerator<IConnectionParameter> IEnumerable<IConnectionParameter>.GetEnumerator()
        {
            foreach (ConnectionParameter param in this)
                yield return param;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Resolves to the base collection's public enumerator, since the explicit
            // implementations here are not reachable through this.
            return this.GetEnumerator();
        }

        bool IConnectionParameterCollection.Contains(string parameterName)
        {
            return Contains(parameterName);
        }

        bool IConnectionParameterCollection.Remove(string parameterName)
        {
            return Remove(parameterName);
        }
    }
}
