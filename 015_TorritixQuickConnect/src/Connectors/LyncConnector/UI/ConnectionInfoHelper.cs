/*
 * Exposes a connection parameter collection to UI bindings as Lync URL, login and password string
 * properties that read and write the collection in place. Each setter changes the shared
 * collection and then raises a change notification named after the parameter key. On construction,
 * a password stored unencrypted is re-added as encrypted. GetCopy clones a collection without the
 * named parameters.
 */
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using Torritix.QuickConnect.UnifiedConnectorModel;
using System.Collections.Generic;

namespace Torritix.QuickConnect.Connectors.LyncConnector.UI
{
    public class ConnectionInfoHelper : Notifier
    {
        private readonly IConnectionParameterCollection _connectionParameters;

        public ConnectionInfoHelper(IConnectionParameterCollection connectionParameters)
        {
            _connectionParameters = connectionParameters;

            // Runs before any binding reads or writes, so edits start from an encrypted password
            // entry.
            ReplaceNonencryptedPasswordParameter(AuthParameters.Password);
        }

        private void ReplaceNonencryptedPasswordParameter(string paramName)
        {
            // The value is carried over and the entry is re-added with the encrypted flag, because
            // Add is the only shown way to set that flag.
            if (_connectionParameters.Contains(paramName) && !_connectionParameters[paramName].IsEncrypted)
            {
                var password = _connectionParameters[paramName].Value;
                _connectionParameters.Remove(paramName);
                _connectionParameters.Add(paramName, password, true);
            }
        }
        
        public IConnectionParameterCollection ConnectionParameters
        {
            get { return _connectionParameters; }
        }

        public string LyncUrl
        {
            get { return GetProperty(AuthParameters.LyncUrl); }
            set { SetProperty(AuthParameters.LyncUrl, value); }
        }

        public string Login
        {
            get { return GetProperty(AuthParameters.Login); }
            set { SetProperty(AuthParameters.Login, value); }
        }

        public string Password
        {
            get { return GetProperty(AuthParameters.Password); }
            set { SetProperty(AuthParameters.Password, value, true); }
        }
        
        public static IConnectionParameterCollection GetCopy(IConnectionParameterCollection baseParams, params string[] paramsToExclude)
        {
            // Removals act on the clone, so baseParams keeps every entry.
            var copy = baseParams.Clone();
            foreach (var paramName in paramsToExclude)
            {
                copy.Remove(paramName);
            }

            return copy;
        }

        public IConnectionParameterCollection GetCopy(params string[] paramsToExclude)
        {
            return GetCopy(_connectionParameters, paramsToExclude);
        }

        #region private methods

        /// <summary>
        /// Example: an empty value removes an existing entry, but if the entry is absent the
        /// else-if branch still adds it with that empty value.
        /// </summary>
        private void SetProperty(string property, string newValue, bool isSecured = false)
        {
            if (string.IsNullOrEmpty(newValue) && _connectionParameters.Contains(property))
                _connectionParameters.Remove(property);
            else if (!_connectionParameters.Contains(property))
            { // Add property if not exist
                if (isSecured) _connectionParameters.Add(property, newValue, true);
                else _connectionParameters.Add(property, newValue);
            }
            else _connectionParameters[property].Value = newValue;

            // Raised in all three branches, using the parameter key as the notified name.
            Notify(property);
        }

        private string GetProperty(string property)
        {
            // Absent parameters read as an empty string, not null.
            if (!_connectionParameters.Contains(property))
                return "";

            return _connectionParameters[property].Value;
        }

        #endregion
    }
}
